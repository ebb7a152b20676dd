/*
 * Window position, size and a topmost flag, kept as public fields.
 */
namespace SyveFen.Alerts
{
    public class AlertWindowSettings
    {
        public double Left;
        public double Top;
        public double Width;
        public double Height;
        public bool TopMost;
    }
}
