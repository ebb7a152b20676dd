/*
 * Holds the position, size, text, colours, alignment, visibility and font of a drawn label.
 */
using System.Drawing;

public sealed class LabelStyle
{
    public enum TextAlign
    {
        Left,
        Right,
        Center
    }

    public TextAlign alignment = TextAlign.Center;

    public int height;

    public string title;

    public string subtitle;

    public int left;

    public int top;

    public int width;

    public bool isVisible;

    public Font font = new Font(ResourceStrings.LookupString(-1879445717), 9f, FontStyle.Regular, GraphicsUnit.Point, 204);

    /// <summary>
    /// The getter returns the font's size in its own unit.
    /// </summary>
    public float FontSize
    {
        get
        {
            return font.Size;
        }
        set
        {
            // The default font is in points, but the setter rebuilds the font in pixels with
            // regular style, so it drops any other style.
            font = new Font(font.FontFamily, value, FontStyle.Regular, GraphicsUnit.Pixel, 204);
        }
    }

    public Color backColor;

    public Color foreColor;

    public Color borderColor;

    /// <summary>
    /// Returns a fixed looked-up string whatever the field values.
    /// </summary>
    public override string ToString()
    {
        return ResourceStrings.LookupString(-1879452781);
    }
}
