using System;

namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// Биржа: код, часовой пояс и время торговой сессии (по времени биржи). Приходит с сервера данных в JSON.
	/// </summary>
	public class Exchange
	{
		public string ExchangeCode { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Windows time zone id; empty means UTC.
		/// </summary>
		public string TimeZone { get; set; }

		/// <summary>
		/// Session start; a start at or after SessionEnd opens on the evening before the trading day.
		/// </summary>
		public TimeSpan SessionStart { get; set; }

		public TimeSpan SessionEnd { get; set; }

		private TimeZoneInfo Zone => string.IsNullOrEmpty(TimeZone) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(TimeZone);

		/// <summary>
		/// Start and end (exchange time) of the session of the trading day that holds time, or null on a weekend.
		/// </summary>
		/// <param name="time">The moment.</param>
		/// <param name="isUtc">time is UTC (else exchange time).</param>
		public Tuple<DateTime, DateTime> GetWorkingDateTime(DateTime time, bool isUtc)
		{
			var local = isUtc ? TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(time, DateTimeKind.Utc), Zone) : time;
			var overnight = SessionStart >= SessionEnd;
			// After the close of an overnight session the next trading day has begun.
			var day = overnight && local.TimeOfDay >= SessionEnd ? local.Date.AddDays(1) : local.Date;

			if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
				return null;

			return Tuple.Create((overnight ? day.AddDays(-1) : day) + SessionStart, day + SessionEnd);
		}

		public DateTime ToUtcTime(DateTime exchangeTime)
		{
			return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(exchangeTime, DateTimeKind.Unspecified), Zone);
		}

		public Exchange Clone() => (Exchange)MemberwiseClone();

		public override string ToString() => ExchangeCode;
	}
}
