namespace OBVENO.Types
{
	/// <summary>
	/// Range of trade history that price totals are built from; Custom leaves the range to be set
	/// elsewhere rather than derived from the calendar.
	/// </summary>
	public enum AllPriceInterval {
	    Contract,
	    CurrentWeek,
	    CurrentDay,
	    CurrentMonth,
	    LastWeek,
	    LastDay,
	    LastMonth,
	    Custom,
	    // The chart histogram's own ranges: quarter, year, the visible (selected) bars, all history.
	    Quarter,
	    Year,
	    Visible,
	    All,
	    None
	}
}
