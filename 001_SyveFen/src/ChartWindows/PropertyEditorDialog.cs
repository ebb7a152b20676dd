/*
 * Generic OK/Cancel dialog around a property grid. When setting names are given, only those
 * properties are shown, and otherwise all properties are generated. OK runs the supplied action.
 * If the action throws, its message is shown and the dialog stays open. Otherwise DialogResult
 * becomes true and the window closes.
 */
using System;
using System.Linq;
using System.Windows;
using OBVENO.View.WPFMessageBox;

namespace ChartWindows
{
  public sealed partial class PropertyEditorDialog : OBVENO.View.StyledWindow
  {
	private readonly System.Action judgeAction;

	public PropertyEditorDialog(System.Action judgeAction, System.Collections.Generic.IEnumerable<string> settingNames = null)
	{
	  if (judgeAction == null) {
		throw new System.ArgumentNullException("judgeAction");
	  }

	  this.judgeAction = judgeAction;
	  InitializeComponent();
	  // Auto-generation stays on only without a name list. With one, the explicit
	  // PropertyDefinition below limits the grid to those properties.
	  OptionsGrid.AutoGenerateProperties = settingNames == null;

	  if (settingNames != null) {
		OptionsGrid.PropertyDefinitions.Add(new Xceed.Wpf.Toolkit.PropertyGrid.PropertyDefinition() {
		  TargetProperties = settingNames.ToArray()
		});
	  }
	}

	/// <summary>
	/// Binds two-way by default, so a binding on SelectedObject updates its source without
	/// specifying a Mode.
	/// </summary>
	public static readonly System.Windows.DependencyProperty SelectedObjectProperty = System.Windows.DependencyProperty.Register("SelectedObject", typeof(object), typeof(ChartWindows.PropertyEditorDialog), new System.Windows.FrameworkPropertyMetadata(default(object), System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

	public object SelectedObject {
	  get {
		return (object)GetValue(SelectedObjectProperty);
	  } set {
		SetValue(SelectedObjectProperty, value);
	  }
	}

	private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
	  try {
		judgeAction();
		DialogResult = true;
		Close();
	  } catch (System.Exception ex) {
		WPFMessageBox.Show(this, ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
	  }
	}

	private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
	{
	  DialogResult = false;
	  Close();
	}
  }
}
