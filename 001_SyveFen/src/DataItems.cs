/*
 * Plain data holders with public mutable fields and no behaviour, grouping positions, clickable
 * regions, price bars, timed counters, configuration, sessions, ticks and drawing styles. All are
 * classes except TypedPair, a struct that is copied on each assignment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public sealed class PositionBounds
{
    /// <summary>
    /// Fields start at zero, so a new instance has an empty box until every field is set.
    /// </summary>
    public int X;
    public int Y;
    public int Width;
    public int Height;
}

public sealed class ClickableRegion
{
    public int Row;
    public int Column;
    public Rectangle Bounds;
    /// <summary>
    /// Null until assigned, so callers must check it before invoking.
    /// </summary>
    public Action OnClick;
}

public sealed class PriceBar
{
    /// <summary>
    /// Prices here are double, while PriceTimeEntry keeps its price as decimal.
    /// </summary>
    public double Open;
    public double High;
    public double Low;
    public double Close;
    public DateTime Time;
}

public sealed class TimedEntry
{
    public DateTime Timestamp;
    public int Index;
    public int Count;
}

public sealed class ConfigBundle
{
    public string[] Names;
    public Dictionary<string, bool> OptionFlags;
    public OrderCollection Display;
}

public sealed class SessionRange
{
    public bool IsEnabled;
    public DateTime StartTime;
    public DateTime EndTime;
}

public sealed class TickEntry
{
    public KeyValuePair<string, ChartWindows.Instrument2> Entry;
    public OBVENO.Types.Tick Tick;
}

public sealed class TimeStamped
{
    public DateTime Time;
    public int Index;
    /// <summary>
    /// Close is an int here, unlike the double prices in PriceBar.
    /// </summary>
    public int Close;
}

internal sealed class BrushedRegion
{
    public Rectangle Bounds;
    public Brush Fill;
    public string Text;
}

public sealed class PriceTimeEntry
{
    public decimal Price;
    public DateTime Time;
}

internal struct TypedPair
{
    public CellValue Cell;
    public int Index;
}

internal sealed class ShapeStyle
{
    public int X;
    public int Y;
    public Brush Fill;
    public int Thickness;
}
