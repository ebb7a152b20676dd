/*
 * Exposes the primary display's work-area width and height, in WPF device-independent units.
 */
using System.Windows;

public static class ScreenMetrics
{
    public static double Width
    {
        get
        {
            return SystemParameters.WorkArea.Width;
        }
    }
    
    public static double Height
    {
        get
        {
            return SystemParameters.WorkArea.Height;
        }
    }
}
