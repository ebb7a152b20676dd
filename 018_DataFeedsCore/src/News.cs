using System;

namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Важность новости.
	/// </summary>
	public enum NewsType
	{
		NoNews,
		Normal,
		Breaking,
		High,
		Low
	}

	/// <summary>
	/// Новость от брокера.
	/// </summary>
	public class News
	{
		public long Id { get; set; }
		public NewsType Type { get; set; }
		public DateTime Time { get; set; }
		public string Source { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }

		public override string ToString() => string.Format("{0} {1} {2}: {3}", Time, Type, Source, Title);
	}
}
