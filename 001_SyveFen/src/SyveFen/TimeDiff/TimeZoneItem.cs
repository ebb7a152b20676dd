/*
 * Pairs a target with an integer time zone. ToString formats the target alone when TimeZone is 0
 * and formats both values otherwise.
 */
namespace SyveFen.TimeDiff
{
	public class TimeZoneItem
	{
		public string Exchange = string.Empty;
		private string target;
		private int timeZone;

		public TimeZoneItem()
		{
			
		}

		public string Target { get => this.target; set => this.target = value; }
		public int TimeZone { get => this.timeZone; set => this.timeZone = value; }
		public override string ToString()
		{
			return TimeZone == 0
				   ? string.Format(ResourceStrings.LookupString(-1879494831), Target)
				   : string.Format(ResourceStrings.LookupString(-1879494847), Target, TimeZone);
		}
	}
}
