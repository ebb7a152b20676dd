/// <summary>
/// Holds a layout snapshot: an Instruction array, a CounterState array, a visibility flag, a
/// caption, and an integer width and height, each behind a plain get/set pair. The setters store
/// the reference they are given, so an array passed in stays shared with the caller.
/// </summary>
internal sealed class LayoutState
{
    private Instruction[] slots;

    private CounterState[] frames;

    private bool visible;

    private string caption;

    private int width;

    private int height;

    public Instruction[] GetSlots()
    {
        return this.slots;
    }

    public void SetSlots(Instruction[] e)
    {
        this.slots = e;
    }

    public CounterState[] GetFrames()
    {
        return this.frames;
    }

    public void SetFrames(CounterState[] e)
    {
        this.frames = e;
    }

    public bool GetVisible()
    {
        return this.visible;
    }

    public void SetVisible(bool e)
    {
        this.visible = e;
    }

    public string GetCaption()
    {
        return this.caption;
    }

    public void SetCaption(string e)
    {
        this.caption = e;
    }

    public int GetWidth()
    {
        return this.width;
    }

    public void SetWidth(int e)
    {
        this.width = e;
    }

    public int GetHeight()
    {
        return this.height;
    }

    public void SetHeight(int e)
    {
        this.height = e;
    }
}
