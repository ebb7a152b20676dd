/*
 * Helpers for building message fields, writing scheme metadata files, resetting orders, limiting
 * expiry dates and ensuring directories exist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using OBVENO.Common;
using OBVENO.Common.Logging;
using OBVENO.DataFeedsCore;
using OBVENO.PlazaConnector.Schemas;
using MoreLinq;

internal static class PlazaExtensions
{
	public static string FormatDecimal(this decimal value)
	{
		// Rounds to at most five decimals in invariant culture and left-pads with zeros to 16
		// characters, so 1.5 becomes "00000000000001.5". Longer strings are left as they are.
		return value.ToString("0.#####", CultureInfo.InvariantCulture).PadLeft(16, '0');
	}

	public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args)
	{
		return builder.AppendFormat(format, args).AppendLine();
	}

	public static string FormatDate(this DateTime value)
	{
		return value.ToString("yyyyMMdd");
	}

	public static string GetAccountSuffix(this Portfolio portfolio)
	{
		// Takes the last three characters of AccountID. An id shorter than three characters throws
		// ArgumentOutOfRangeException.
		return portfolio.AccountID.Substring(portfolio.AccountID.Length - 3);
	}

	public static bool HasAggregateScheme(this IEnumerable<Scheme> schemes)
	{
		// Returns true if any scheme has one of the five aggregate types, and false for an empty
		// sequence.
		return schemes.Any(sc =>
			sc.Type == SchemeType.McxAggr
			|| sc.Type == SchemeType.McxCcAggr
			|| sc.Type == SchemeType.FutAggr5
			|| sc.Type == SchemeType.FutAggr20
			|| sc.Type == SchemeType.FutAggr50);
	}

	/// <summary>
	/// Writes one file per stream into path/Meta, named by the stream's SchemeFileName and
	/// overwriting any existing file. Each file holds a STREAM header, one MSG line per table, then
	/// a DATA block per scheme with one RECORD line per field.
	/// </summary>
	public static void ExportSchemes(this IEnumerable<Scheme> schemes, string path)
	{
		foreach (var group in schemes.GroupBy(sc => sc.Stream))
		{
			var groupSchemes = group.ToArray();
			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("[STREAM]\t{0}", group.Key.SchemeName);
			foreach (var scheme in groupSchemes)
				stringBuilder.AppendLine("[MSG]\t{0}", scheme.TableName);
			foreach (var scheme in groupSchemes)
			{
				stringBuilder.AppendLine();
				stringBuilder.AppendLine("[DATA]\t{0}\t{1}", scheme.SchemeName, scheme.TableName);
				foreach (var field in scheme)
					stringBuilder.AppendLine("[RECORD]\t{0}\t{1}", field.Name, field.PlazaType);
			}

			var directory = Path.Combine(path, "Meta");
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			File.WriteAllText(Path.Combine(directory, group.Key.SchemeFileName), stringBuilder.ToString());
		}
	}

	public static void ResetOrderState(this Order order)
	{
		order.ExtId = 0;
		order.Id = string.Empty;
		order.State = default(OrderStates);
		order.Time = DateTime.MinValue;
		order.Unfilled = 0;
	}

	public static DateTime? GetExpiryWithinMonth(this Message message, Field expiryDateField)
	{
		// Past dates become today. Dates more than 30 days ahead give null, so today+30 is
		// returned and today+31 is not.
		var expiryDate = message.Get<DateTime>(expiryDateField);
		if (expiryDate < DateTime.Today)
			return DateTime.Today;

		var today = DateTime.Today;
		return expiryDate > today.AddDays(30)
			? default(DateTime?)
			: expiryDate;
	}

	public static Tuple<string, bool> EnsureDirectory(this string path)
	{
		// The flag is true when the directory already existed and false when this call created it.
		if (Directory.Exists(path))
			return new Tuple<string, bool>(path, true);

		Directory.CreateDirectory(path);
		return new Tuple<string, bool>(path, false);
	}
}
