using System.Windows.Controls.Primitives;

namespace OBVENO.View
{
	/// <summary>
	/// An on/off switch: a toggle button drawn as a switch by its style in Themes/Generic.xaml.
	/// </summary>
	public class ToggleSwitch : ToggleButton
	{
	}
}
