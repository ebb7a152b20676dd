/*
 * Decides whether a price level reaches a configured threshold for one measure (volume, ask, bid
 * or trade count). When it does, it records which side is highlighted and the colors to use.
 */
using System.Drawing;
using SyveFen;
using OBVENO.Types;

public sealed class EjectionClusterHighlighter
{
    public bool BidTriggered;
    public bool AskTriggered;
    public Color CurrentColor;
    public Color CurrentTextColor;

    private readonly int _threshold;
    private readonly EjectoinClusterType _clusterType;
    private readonly Color _highlightColor;
    private readonly Color _textColor;

    public Color AskColor = Color.Black;
    public Color BidColor = Color.Black;

    public EjectionClusterHighlighter(int threshold, EjectoinClusterType clusterType, Color highlightColor, Color textColor)
    {
        _threshold = threshold;
        _clusterType = clusterType;
        _highlightColor = highlightColor;
        _textColor = textColor;
    }

    public bool TryHighlight(PriceInfo info)
    {
        // A threshold of zero turns the check off, so nothing is ever highlighted.
        if (_threshold == 0)
            return false;

        bool reached =
            (_clusterType == EjectoinClusterType.Volume && info.Vol >= _threshold)
            || (_clusterType == EjectoinClusterType.Ask && info.Ask >= _threshold)
            || (_clusterType == EjectoinClusterType.Bid && info.Bid >= _threshold)
            || (_clusterType == EjectoinClusterType.Trades && info.Ticks >= _threshold);

        if (!reached)
            return false;

        // Volume and Trades matches mark both sides. Flags and colors are only ever set here,
        // never cleared, so they stay set across later calls. Example: the Ask type with threshold
        // 500 triggers on an Ask of exactly 500.
        if (_clusterType == EjectoinClusterType.Bid)
        {
            BidColor = _highlightColor;
            BidTriggered = true;
        }
        else if (_clusterType == EjectoinClusterType.Ask)
        {
            AskTriggered = true;
            AskColor = _highlightColor;
        }
        else
        {
            BidTriggered = AskTriggered = true;
            BidColor = AskColor = _highlightColor;
        }

        CurrentColor = _highlightColor;
        CurrentTextColor = _textColor;
        return true;
    }
}
