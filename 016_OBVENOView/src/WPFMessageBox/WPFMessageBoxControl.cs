/*
 * Gives the control a default style looked up under its own type, instead of inheriting Control's.
 */
using System.Windows;
using System.Windows.Controls;

namespace OBVENO.View.WPFMessageBox
{
	public class WPFMessageBoxControl : Control
	{
		static WPFMessageBoxControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WPFMessageBoxControl), new FrameworkPropertyMetadata(typeof(WPFMessageBoxControl)));
		}
	}
}
