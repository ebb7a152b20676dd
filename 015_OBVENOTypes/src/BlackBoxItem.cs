using System;

namespace OBVENO.Types
{
	/// <summary>
	/// A signal of the black box indicator: time, level and type (see <see cref="BlackBoxItemType"/>).
	/// </summary>
	public class BlackBoxItem
	{
		public DateTime Time;

		public double Level;

		public byte Type;
	}

	/// <summary>
	/// Type codes of <see cref="BlackBoxItem"/>: 1 sell and 2 buy (as the point-and-figure markers
	/// set), 3 the strong and 0 the weak counter signal.
	/// </summary>
	public static class BlackBoxItemType
	{
		public const byte SideEnergy = 0;
		public const byte Buy = 2;
		public const byte Energy = 3;
	}
}
