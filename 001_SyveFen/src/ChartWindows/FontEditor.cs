/*
 * Supplies a property-grid editor for System.Drawing.Font values. The grid calls ResolveEditor for
 * a property item. That call binds this control's Font dependency property two-way to the item, so
 * a font picked in the WinForms FontDialog flows back into the edited property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace ChartWindows
{
    public sealed partial class FontEditor : UserControl, ITypeEditor
    {
		/// <summary>
		/// Default is null, and the property binds two-way unless a binding says otherwise.
		/// </summary>
		public static readonly DependencyProperty FontProperty = DependencyProperty.Register(ResourceStrings.LookupString(-1879451404), typeof(System.Drawing.Font), typeof(FontEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public FontEditor()
		{
			InitializeComponent();
		}

		public System.Drawing.Font Font
		{
			get
			{
				return (System.Drawing.Font)GetValue(FontProperty);
			}
			set
			{
				SetValue(FontProperty, value);
			}
		}

		public FrameworkElement ResolveEditor(PropertyItem e)
		{
			Binding binding = new Binding(ResourceStrings.LookupString(-1879452105));
			binding.Source = e;
			binding.ValidatesOnExceptions = true;
			binding.ValidatesOnDataErrors = true;
			binding.Mode = BindingMode.TwoWay;
			// The binding targets this same control, which is then returned as the editor
			// instance.
			BindingOperations.SetBinding(this, FontProperty, binding);
			return this;
		}

		private void OnChooseFontClick(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FontDialog fontDialog = new System.Windows.Forms.FontDialog();
			// The dialog is preloaded only when a font exists; otherwise it opens with its own
			// default.
			if (Font != null)
			{
				fontDialog.Font = Font;
			}
			// Cancelling leaves Font unchanged.
			if (fontDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				Font = fontDialog.Font;
			}
		}
	}
}
