/*
 * Pairs a display name with a brush for the editor's color and brush lists.
 */
namespace OBVENO.Common.Xaml.BrushEditors
{
	using System.Windows.Media;

	public class BrushItem
	{
		private string _name;
		private Brush _value;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public Brush Brush
		{
			get { return _value; }
			set { _value = value; }
		}
	}
}
