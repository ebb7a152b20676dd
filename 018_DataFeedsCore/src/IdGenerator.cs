using System.Globalization;
using System.Threading;

namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Thread-safe source of increasing ids; the first id is start + 1.
	/// </summary>
	public class IdGenerator
	{
		private long _current;

		public IdGenerator(long start = 0)
		{
			_current = start;
		}

		public long GetLong() => Interlocked.Increment(ref _current);

		public uint GetUint() => unchecked((uint)GetLong());

		public string GetString() => GetLong().ToString(CultureInfo.InvariantCulture);
	}
}
