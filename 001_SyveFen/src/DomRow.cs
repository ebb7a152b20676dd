/*
 * Holds one price level's figures for display: the volume, trade count, bid, ask and delta copied
 * from a PriceInfo at construction, plus one WPF brush per column. The price text is derived from
 * the integer level on every read. It uses the instrument's tick size and a row multiplier, and
 * shows either a whole-and-320ths form or the instrument's own format string.
 */
using System;
using OBVENO.Types;

internal sealed class DomRow
{
    /// <summary>
    /// Recomputed on each read from the readonly Level; the setter discards any assigned value, so
    /// the text is fixed once the row is built.
    /// </summary>
    public string Price
    {
        get
        {
            return FormatPrice(Level);
        }

        set
        {
        }
    }

    public int Volume
    {
        get
        {
            return volume;
        }

        set
        {
            volume = value;
        }
    }

    public int trades
    {
        get
        {
            return tradeCount;
        }

        set
        {
            tradeCount = value;
        }
    }

    public int Bid
    {
        get
        {
            return bidVolume;
        }

        set
        {
            bidVolume = value;
        }
    }

    public int Ask
    {
        get
        {
            return askVolume;
        }

        set
        {
            askVolume = value;
        }
    }

    public int delta
    {
        get
        {
            return deltaValue;
        }

        set
        {
            deltaValue = value;
        }
    }

    /// <summary>
    /// The brushes stay null until a caller assigns them.
    /// </summary>
    public System.Windows.Media.Brush PriceBrush
    {
        get
        {
            return priceBrush;
        }

        set
        {
            priceBrush = value;
        }
    }

    public System.Windows.Media.Brush VolumeBrush
    {
        get
        {
            return volumeBrush;
        }

        set
        {
            volumeBrush = value;
        }
    }

    public System.Windows.Media.Brush TradesBrush
    {
        get
        {
            return tradesBrush;
        }

        set
        {
            tradesBrush = value;
        }
    }

    public System.Windows.Media.Brush BidBrush
    {
        get
        {
            return bidBrush;
        }

        set
        {
            bidBrush = value;
        }
    }

    public System.Windows.Media.Brush AskBrush
    {
        get
        {
            return askBrush;
        }

        set
        {
            askBrush = value;
        }
    }

    public System.Windows.Media.Brush DeltaBrush
    {
        get
        {
            return deltaBrush;
        }

        set
        {
            deltaBrush = value;
        }
    }

    /// <summary>
    /// The price equals level * step * multiplier. When IsFractional is set, the fraction is shown in
    /// 1/320ths. Example: 101.25 gives 101 and 80.
    /// </summary>
    private string FormatPrice(double level)
    {
        double price = level * priceStep * multiplier;
        if (instrument.IsFractional)
        {
            double integerPart = Math.Truncate(price);
            // Truncate drops any remainder below one 320th rather than rounding it; a remainder
            // worth 95.9 320ths shows as 95.
            double fraction = Math.Truncate((price - integerPart) * 320.0);
            // Joins the integer part and the 320ths count with a separator and a number format,
            // both taken from ResourceStrings lookups, and formats both numbers with the invariant
            // culture.
            string text = Math.Truncate(price).ToString(System.Globalization.CultureInfo.InvariantCulture) + ResourceStrings.LookupString(-1879445699) + fraction.ToString(ResourceStrings.LookupString(-1879445723), System.Globalization.CultureInfo.InvariantCulture);
            return text;
        }

        // Non-fractional instruments pass the whole price as argument 0 of the instrument's
        // composite format string.
        return string.Format(instrument.PriceFormat, price);
    }

    public readonly int Level;
    private readonly string priceFormat = string.Empty;
    private int multiplier = 1;

    /// <summary>
    /// num becomes the multiplier applied on top of the tick size, and the counts go in through the
    /// property setters. Price reads instrument only when it is read, so assigning instrument last
    /// still comes before any Price read.
    /// </summary>
    public DomRow(OBVENO.Types.PriceInfo priceInfo, ChartWindows.Instrument2 security, int num, int level)
    {
        multiplier = num;
        priceStep = security.TickSize;
        priceFormat = security.PriceFormat;
        Level = level;
        this.Volume = priceInfo.Vol;
        this.trades = priceInfo.Ticks;
        this.Bid = priceInfo.Bid;
        this.Ask = priceInfo.Ask;
        this.delta = priceInfo.Delta;
        instrument = security;
    }

    private readonly ChartWindows.Instrument2 instrument;
    private readonly double priceStep;
    private int volume;
    private int tradeCount;
    private int bidVolume;
    private int askVolume;
    private int deltaValue;

    private System.Windows.Media.Brush priceBrush;
    private System.Windows.Media.Brush volumeBrush;
    private System.Windows.Media.Brush tradesBrush;
    private System.Windows.Media.Brush bidBrush;
    private System.Windows.Media.Brush askBrush;
    private System.Windows.Media.Brush deltaBrush;

    public override string ToString()
    {
        // Pairs Level and Volume through a format string taken from a ResourceStrings lookup.
        return string.Format(ResourceStrings.LookupString(-1879458740), Level, Volume);
    }
}
