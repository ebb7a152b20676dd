/*
 * Groups ticks into one trade, keeping the first and last tick, the full list and running sums of
 * volume and OI. The constructor adds its first tick through AddTick, so the sums start with it.
 */
namespace OBVENO.Types
{
	using System.Collections.Generic;

	public class SimpleBigTrade
	{
		public int Volume;

		public byte ID;

		public int OI;

		public bool IsAdded;

		public Tick FirstTick;

		public Tick LastTick;

		public List<Tick> Ticks = new List<Tick>();

		public SimpleBigTrade()
		{
		}

		public SimpleBigTrade(Tick t, byte id)
		{
			this.ID = id;
			this.FirstTick = t;
			AddTick(t);
		}

		public void AddTick(Tick t)
		{
			this.OI += t.OI;
			this.LastTick = t;
			this.Ticks.Add(t);
			this.Volume += t.Print.Volume;
		}

		/// <summary>
		/// The copy gets its own list but shares the Tick objects. OI is not copied, so it is 0 in
		/// the copy.
		/// </summary>
		public SimpleBigTrade GetCopy()
		{
			SimpleBigTrade copy = new SimpleBigTrade();
			copy.FirstTick = this.FirstTick;
			copy.LastTick = this.LastTick;
			copy.Ticks = this.Ticks.GetRange(0, this.Ticks.Count);
			copy.Volume = this.Volume;
			copy.IsAdded = this.IsAdded;
			copy.ID = ID;
			return copy;
		}
	}
}
