/*
 * Plain holder for one tick window's saved state. Its settings field uses the parameterless color
 * constructor, so it starts with the built-in colors rather than a stored scheme.
 */
namespace SyveFen
{
	using System.Drawing;
	using System.Windows.Forms;

	public class TickWindowSetting
	{
		public FormWindowState State;
		public int MinFilter;
		public int MaxFilter;
		public string LayoutName = ResourceStrings.LookupString(-1879447386);
		public string instrument = string.Empty;
		public Point location = new Point();
		public Size size = new Size();
		public int Width = 5;
		public int height = 5;
		public TickClusterColorSettings settings = new TickClusterColorSettings();
		public bool ShowDOM = true;
	}
}
