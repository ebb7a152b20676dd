/// <summary>
/// Holds the state of one series entry in a chart source: enabled and selected flags, a label, a
/// primary and an extra SessionState, and two SessionState arrays. Each Get/Set pair reads or
/// writes one field directly, with no checks and no change notification, and GetItemKind always
/// reports ItemKind.Series.
/// </summary>
internal sealed class ChartSeriesItem : ChartSourceBase
{
    /* ======================================= Methods ======================================= */

    public bool GetEnabled()
    {
        ChartSeriesItem item = this;
        return item.enabled;
    }

    public void SetEnabled(bool value)
    {
        this.enabled = value;
    }

    public bool GetSelected()
    {
        ChartSeriesItem item = this;
        return item.selected;
    }

    public void SetSelected(bool value)
    {
        this.selected = value;
    }

    public SessionState GetPrimaryItem()
    {
        ChartSeriesItem item = this;
        return item.primaryItem;
    }

    public void SetPrimaryItem(SessionState value)
    {
        this.primaryItem = value;
    }

    public string GetLabel()
    {
        ChartSeriesItem item = this;
        return item.label;
    }

    public void SetLabel(string value)
    {
        this.label = value;
    }

    public SessionState[] GetItems()
    {
        ChartSeriesItem item = this;
        return item.items;
    }

    /// <summary>
    /// Stores the caller's array reference, not a copy, so later changes to that array show through
    /// GetItems; null is accepted as is.
    /// </summary>
    public void SetItems(SessionState[] value)
    {
        this.items = value;
    }

    public SessionState[] GetSecondaryItems()
    {
        ChartSeriesItem item = this;
        return item.secondaryItems;
    }

    public void SetSecondaryItems(SessionState[] value)
    {
        this.secondaryItems = value;
    }

    public SessionState GetExtraItem()
    {
        ChartSeriesItem item = this;
        return item.extraItem;
    }

    public void SetExtraItem(SessionState value)
    {
        this.extraItem = value;
    }

    /// <summary>
    /// The kind is fixed for this type, so code that switches on it treats every instance as a
    /// series.
    /// </summary>
    public override ItemKind GetItemKind()
    {
        return ItemKind.Series;
    }

    /* ======================================= Fields ======================================= */

    bool enabled;

    bool selected;

    SessionState primaryItem;

    string label;

    SessionState[] items;

    SessionState[] secondaryItems;

    SessionState extraItem;
}
