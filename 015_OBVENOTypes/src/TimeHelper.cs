using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OBVENO.Types
{
	/// <summary>
	/// Unix-time conversions (seconds since 1970-01-01, no time-zone shift) and small helpers.
	/// </summary>
	public static class TimeHelper
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

		public static DateTime ConvertTime(int unixTime)
		{
			return Epoch.AddSeconds(unixTime);
		}

		public static int ConvertTime(DateTime time)
		{
			return time.ToUnixTimestamp();
		}

		public static int ConvertToUnixTimestamp(DateTime time)
		{
			return time.ToUnixTimestamp();
		}

		public static int ToUnixTimestamp(this DateTime time)
		{
			return (int)(time - Epoch).TotalSeconds;
		}

		public static int WeekNumber(DateTime time)
		{
			return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
		}

		/// <summary>
		/// True when the sequence is not null and has at least one item.
		/// </summary>
		public static bool IsAny<T>(this IEnumerable<T> source)
		{
			return source != null && source.Any();
		}

		/// <summary>
		/// Price in ticks divided by scale: down (toward zero) when scaleByLowerValue, else up when
		/// there is a remainder.
		/// </summary>
		internal static int ScalePrice(int price, int scale, bool scaleByLowerValue)
		{
			int res = (price - price % scale) / scale;
			return scaleByLowerValue || price % scale == 0 ? res : res + Math.Sign(price);
		}
	}
}
