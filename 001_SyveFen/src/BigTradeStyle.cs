/// <summary>
/// Plain holder of display options for big trades, with light blue as the default color.
/// </summary>
public sealed class BigTradeStyle
{
    public int Opacity;
    public bool ShowLabels;
    public bool ShowVolume;
    public bool ShowPrices;
    public bool Highlight;
    public System.Drawing.Color Color = System.Drawing.Color.LightBlue;
}
