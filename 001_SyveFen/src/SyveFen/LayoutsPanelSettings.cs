/*
 * Layouts panel visibility, position, size and topmost flag, kept as public fields.
 */
namespace SyveFen
{
    public class LayoutsPanelSettings
    {
        public bool Visible;
        public double Left;
        public double Top;
        public double Width;
        public double Height;
        public bool Topmost;
    }
}
