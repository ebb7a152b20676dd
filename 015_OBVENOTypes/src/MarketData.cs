namespace OBVENO.Types
{
	/// <summary>
	/// One price level: price in ticks, volume and order count.
	/// </summary>
	public class MarketData
	{
		public int Price;

		public int Volume;

		public int Orders;

		/// <summary>
		/// Copy with the price divided by scale, e.g. 1007 at 5 gives 201 (or 202 rounding up
		/// unless scaleByLowerValue).
		/// </summary>
		public MarketData ScaleIt(int scale, bool scaleByLowerValue)
		{
			MarketData copy = GetCopy();
			copy.Price = TimeHelper.ScalePrice(Price, scale, scaleByLowerValue);
			return copy;
		}

		public MarketData GetCopy()
		{
			return (MarketData)MemberwiseClone();
		}
	}
}
