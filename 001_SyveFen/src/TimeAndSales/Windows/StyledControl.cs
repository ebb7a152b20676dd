/*
 * Overriding the default style key makes WPF look up this control's template by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace TimeAndSales.Windows
{
	public sealed class StyledControl : Control
	{
		static StyledControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
					typeof(StyledControl),
					new FrameworkPropertyMetadata(typeof(StyledControl)));
		}
	}
}
