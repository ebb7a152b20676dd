/*
 * Holds a window's form state, layout name, location and instrument as public fields, with no
 * behaviour of its own.
 */
using System.Windows.Forms;
using System.Drawing;
using static ResourceStrings;


namespace SyveFen
{
    public class DOMWindowSettings
    {
        public FormWindowState State;
        public string LayoutName = LookupString(-1879447386);
        public Point location = new Point();
        public string instrument = string.Empty;
    }
}
