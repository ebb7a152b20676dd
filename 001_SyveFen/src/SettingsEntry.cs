/// <summary>
/// An entry item whose GetItemKind override reports ItemKind.Entry. It carries a SessionState
/// source, a text label and a boolean flag, each through a get/set pair that stores the value
/// unchecked.
/// </summary>
internal sealed class SettingsEntry : ChartSourceBase
{
    private SessionState source;

    private string label;

    private bool flag;

    public SessionState GetSource()
    {
        return this.source;
    }

    public void SetSource(SessionState e)
    {
        this.source = e;
    }

    public string GetLabel()
    {
        return this.label;
    }

    public void SetLabel(string e)
    {
        this.label = e;
    }

    public bool GetFlag()
    {
        return this.flag;
    }

    public void SetFlag(bool e)
    {
        this.flag = e;
    }

    public override ItemKind GetItemKind()
    {
        return ItemKind.Entry;
    }
}
