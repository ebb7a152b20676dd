/// <summary>
/// Holds the display state of one chart series entry: its title, visibility and selection flags, an
/// array of SessionState items, and selected and hover indices that start at -1. Every setter
/// stores its argument as given, without checks, so the indices are not validated against the items
/// array, and the array is kept by reference rather than copied. The item kind is always Default.
/// </summary>
internal sealed class SeriesSelectionState : ChartSourceBase
{
    private string _title;
    private bool _isVisible;
    private bool _isSelected;
    private SessionState[] _items;
    private int _selectedIndex = -1;
    private int _hoverIndex = -1;

    public string GetTitle()
    {
        return _title;
    }

    public void SetTitle(string title)
    {
        _title = title;
    }

    public bool GetIsVisible()
    {
        return _isVisible;
    }

    public void SetIsVisible(bool isVisible)
    {
        _isVisible = isVisible;
    }

    public bool GetIsSelected()
    {
        return _isSelected;
    }

    public void SetIsSelected(bool isSelected)
    {
        _isSelected = isSelected;
    }

    public SessionState[] GetItems()
    {
        return _items;
    }

    public void SetItems(SessionState[] items)
    {
        _items = items;
    }

    public int GetSelectedIndex()
    {
        return _selectedIndex;
    }

    public void SetSelectedIndex(int index)
    {
        _selectedIndex = index;
    }

    public int GetHoverIndex()
    {
        return _hoverIndex;
    }

    public void SetHoverIndex(int index)
    {
        _hoverIndex = index;
    }

    public override ItemKind GetItemKind()
    {
        return ItemKind.Default;
    }
}
