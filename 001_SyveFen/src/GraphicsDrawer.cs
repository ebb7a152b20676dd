using System.Drawing;

/// <summary>A shape queued while a chart is laid out and drawn afterwards.</summary>
public abstract class GraphicsDrawer
{
    public abstract void Draw(Graphics context);
}
