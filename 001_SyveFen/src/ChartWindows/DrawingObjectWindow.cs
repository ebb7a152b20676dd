/*
 * Shows a property-grid editor for one chart drawing object, owned by the given window. Buttons
 * reset the object, save its settings as the default, or delete it. Deleting also removes it from
 * the chart data's drawing-object list and closes the window. Every edited value triggers an
 * immediate redraw of the chart's drawing objects, so changes show while the window is still open.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System.Windows;
using System.Windows.Input;
using SyveFen;
using SyveFen.DrawingObjects;
using OBVENO.View;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace ChartWindows
{
    public sealed partial class DrawingObjectWindow : StyledWindow
    {
		private readonly SyveFen.DrawingObjects.DrawingObject drawingObject;

		public DrawingObjectWindow(Window window, SyveFen.DrawingObjects.DrawingObject selectedObject)
		{
			drawingObject = selectedObject;
			base.Owner = window;
			InitializeComponent();
			// PropertyEditor only exists after InitializeComponent, so the object can be assigned
			// only here.
			PropertyEditor.SelectedObject = selectedObject;
		}

		private void OnResetClick(object o, RoutedEventArgs e)
		{
			((SyveFen.DrawingObjects.DrawingObject)PropertyEditor.SelectedObject).Reset();
		}

		private void OnSaveDefaultClick(object o, RoutedEventArgs e)
		{
			((SyveFen.DrawingObjects.DrawingObject)PropertyEditor.SelectedObject).SaveAsDefault();
		}

		private void OnDeleteClick(object o, RoutedEventArgs e)
		{
			((SyveFen.DrawingObjects.DrawingObject)PropertyEditor.SelectedObject).Delete();
			// The grid's selected object is the same instance stored in the field, so this removes
			// the edited object itself from its chart data.
			drawingObject.Data.DrawingObjects.Remove((SyveFen.DrawingObjects.DrawingObject)PropertyEditor.SelectedObject);
			Close();
		}

		private void OnPropertyValueChanged(object o, PropertyValueChangedEventArgs e)
		{
			drawingObject.ChartCore.DrawNow(SyveFen.Chartingg.ChartControl.ChartChangedArgs.DrawingObjects);
		}

		private void OnCloseClick(object o, RoutedEventArgs e)
		{
			Close();
		}

		private void OnWindowKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
			// Return closes the window just as Escape does, with no other action.
			if (e.Key == Key.Return)
			{
				Close();
			}
		}
	}
}
