using System.Collections.Generic;
using OBVENO.Indicators;
using SyveFen.Chartingg;

/// <summary>
/// Per-bar big-trade cluster kept in a value's AdditionalObj: the levels found and how they are drawn.
/// </summary>
public sealed class ClusterData2
{
    public List<PriceLevel> Values;
    public int MinBigTrade;
    public ObjectType VisualType;
    public int Size;
    public bool FixedSizes;
    public int MaxSize;
    public int MinSize;
    public SelectionType Selection;
}
