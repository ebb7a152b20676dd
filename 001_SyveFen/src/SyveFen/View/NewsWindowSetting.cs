/*
 * Plain data holder for one news window's position, size, topmost flag and layout name, which
 * defaults to the Resources.Left string.
 */
namespace SyveFen.View
{
    using Properties;

    public class NewsWindowSetting
    {
        // Fields
        public double Height;
        public string LayoutName = Resources.Left;
        public double Left;
        public bool TopMost;
        public double Top;
        public double Width;
    }
}
