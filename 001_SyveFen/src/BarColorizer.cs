/*
 * Picks theme-dependent brushes for the cells of DOM rows and highlights the extreme rows of a
 * list. Each Get…Brush method reads ThemeSelector.CurrentTheme on every call and checks it against
 * two looked-up strings in a fixed order. A theme change therefore takes effect on the next call,
 * while brushes already stored on rows stay until the row is reset. ApplyHighlights first resets
 * every row through ResetRow and only then paints the highest and lowest values, so each highlight
 * lands on a row whose brushes start out neutral.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using OBVENO.View.Themes;
using SyveFen;
using SyveFen.DrawingObjects;
using MoreLinq;

internal static class BarColorizer
{
	/// <summary>
	/// These static brushes are created once, and the same instances are handed to every row that
	/// asks for them.
	/// </summary>
	public static readonly Brush DarkThemeWhiteBrush = new SolidColorBrush(Colors.White);
	public static readonly Brush DarkThemeGrayBrush = new SolidColorBrush(Colors.Gray);
	public static readonly Brush DarkThemeTomatoBrush = new SolidColorBrush(Colors.Tomato);
	public static readonly Brush DarkThemeTurquoiseBrush = new SolidColorBrush(Colors.Turquoise);
	public static readonly Brush DarkThemeGreenBrush = new SolidColorBrush(Colors.Green);
	public static readonly Brush DarkThemeRedBrush = new SolidColorBrush(Colors.Red);
	public static readonly Brush LightThemeWhiteBrush = new SolidColorBrush(Colors.White);
	public static readonly Brush LightThemeGrayBrush = new SolidColorBrush(Colors.Gray);
	public static readonly Brush LightThemeTomatoBrush = new SolidColorBrush(Colors.Tomato);
	public static readonly Brush LightThemeTurquoiseBrush = new SolidColorBrush(Colors.Turquoise);
	public static readonly Brush LightThemeGreenBrush = new SolidColorBrush(Colors.Green);
	public static readonly Brush LightThemeRedBrush = new SolidColorBrush(Colors.Red);
	public static readonly Brush FallbackBlackBrush = new SolidColorBrush(Colors.Black);
	public static readonly Brush FallbackGrayBrush = new SolidColorBrush(Colors.Gray);
	public static readonly Brush FallbackTomatoBrush = new SolidColorBrush(Colors.Tomato);
	public static readonly Brush FallbackTurquoiseBrush = new SolidColorBrush(Colors.Turquoise);
	public static readonly Brush FallbackGreenBrush = new SolidColorBrush(Colors.Green);
	public static readonly Brush FallbackRedBrush = new SolidColorBrush(Colors.Red);

	/// <summary>
	/// The first lookup is tested before the second, so a theme name containing both strings gets
	/// the dark-theme brush, and a name containing neither gets the fallback brush. Every other
	/// Get…Brush method follows this same order.
	/// </summary>
	public static Brush GetNeutralBrush()
	{
		if (ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879446543)))
		{
			return DarkThemeWhiteBrush;
		}
		if (!ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879506069)))
		{
			return FallbackBlackBrush;
		}
		return LightThemeWhiteBrush;
	}

	public static Brush GetGrayBrush()
	{
		if (ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879446543)))
		{
			return DarkThemeGrayBrush;
		}
		if (!ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879506069)))
		{
			return FallbackGrayBrush;
		}
		return LightThemeGrayBrush;
	}

	public static Brush GetHighBrush()
	{
		if (ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879446543)))
		{
			return DarkThemeTomatoBrush;
		}
		if (!ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879506069)))
		{
			return FallbackTomatoBrush;
		}
		return LightThemeTomatoBrush;
	}

	public static Brush GetLowBrush()
	{
		if (ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879446543)))
		{
			return DarkThemeTurquoiseBrush;
		}
		if (!ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879506069)))
		{
			return FallbackTurquoiseBrush;
		}
		return LightThemeTurquoiseBrush;
	}

	public static Brush GetPositiveBrush()
	{
		if (ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879446543)))
		{
			return DarkThemeGreenBrush;
		}
		if (!ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879506069)))
		{
			return FallbackGreenBrush;
		}
		return LightThemeGreenBrush;
	}

	public static Brush GetNegativeBrush()
	{
		if (ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879446543)))
		{
			return DarkThemeRedBrush;
		}
		if (!ThemeSelector.CurrentTheme.Contains(ResourceStrings.LookupString(-1879506069)))
		{
			return FallbackRedBrush;
		}
		return LightThemeRedBrush;
	}

	public static void ApplyHighlights(IList<DomRow> rows)
	{
		// A null or empty list returns before anything is reset, so MaxBy and MinBy never run on
		// an empty sequence.
		if (rows == null)
		{
			return;
		}
		if (rows.Count == 0)
		{
			return;
		}
		foreach (DomRow item in rows)
		{
			ResetRow(item);
		}
		// On ties the first of the matching rows gets the brush.
		// With a single row it takes both the high and low price brush, and the low brush is
		// applied last.
		DomRow row = rows.MaxBy((DomRow r) => r.Level).First();
		row.PriceBrush = GetHighBrush();
		row = rows.MinBy((DomRow r) => r.Level).First();
		row.PriceBrush = GetLowBrush();
		row = rows.MaxBy((DomRow r) => r.Volume).First();
		row.VolumeBrush = GetHighBrush();
		// When all rows have equal deltas, or there is a single row, the same row gets the
		// positive brush and then the negative one, so it ends up negative.
		row = rows.MaxBy((DomRow r) => r.delta).First();
		row.DeltaBrush = GetPositiveBrush();
		row = rows.MinBy((DomRow r) => r.delta).First();
		row.DeltaBrush = GetNegativeBrush();
		row = rows.MaxBy((DomRow r) => r.trades).First();
		row.TradesBrush = GetHighBrush();
	}

	private static DomRow ResetRow(DomRow row)
	{
		row.PriceBrush = GetNeutralBrush();
		row.TradesBrush = GetNeutralBrush();
		row.VolumeBrush = GetNeutralBrush();
		row.DeltaBrush = GetNeutralBrush();
		// Each side is compared with the other. With Bid 5 and Ask 3 the bid stays neutral and the
		// ask turns gray. With equal sizes both stay neutral.
		row.BidBrush = GetSideBrush(row.Bid, row.Ask);
		row.AskBrush = GetSideBrush(row.Ask, row.Bid);
		return row;
	}

	private static Brush GetSideBrush(int value, int other)
	{
		int i = value;
		int num = other;
		// Ties count as not smaller, so the gray brush is used only when value is strictly below
		// other.
		if (i >= num)
		{
			return GetNeutralBrush();
		}
		return GetGrayBrush();
	}

	/// <summary>
	/// This only resets the row's brushes. The highlights set by ApplyHighlights depend on the
	/// whole list and are not applied here.
	/// </summary>
	public static DomRow ColorRow(DomRow row)
	{
		row = ResetRow(row);
		return row;
	}
}
