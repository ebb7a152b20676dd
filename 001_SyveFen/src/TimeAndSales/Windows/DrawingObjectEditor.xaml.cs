/*
 * Edits one drawing object of a chart box in a property grid. Each value change redraws the chart
 * box. The buttons remove the object from the box's drawing objects, store its current values as
 * the default, reset it, or close the editor.
 */
using ChartControl = SyveFen.Chartingg.ChartControl;
using System;
using System.Windows;
using OBVENO.Common.Logging;
using SyveFen.Chartingg;
using SyveFen.DrawingObjects;

using ChartWindows;
namespace TimeAndSales.Windows
{
    /// <summary>
    /// Interaction logic for DrawingObjectEditor.xaml
    /// </summary>
    public partial class DrawingObjectEditor : Window
    {
        /// <summary>
        /// This is the chart box that owns the edited object. Deletion goes through its
        /// DrawingObjects and redraws go through its DrawNow.
        /// </summary>
        private readonly ChartControl.ChartBox _ownerChartBox;

        public DrawingObjectEditor(ChartControl.ChartBox chartBox, object drawingObject)
        {
            // The owner chart box's form must be a window, or this cast throws.
            Owner = (Window) chartBox._chartForm;
            InitializeComponent();
            // The button handlers cast the selected object to DrawingObject, so any other object
            // passed in makes them throw.
            PropertyEditor.SelectedObject = drawingObject;
            _ownerChartBox = chartBox;
            Icon = MainWindow.LoadIconFrame();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            _ownerChartBox.DrawingObjects.Remove((DrawingObject) PropertyEditor.SelectedObject);
            Close();
        }

        private void DrawingObjectsPropertyGrid_PropertyValueChanged(object sender,
            Xceed.Wpf.Toolkit.PropertyGrid.PropertyValueChangedEventArgs e)
        {
            try
            {
                // The field is assigned only after SelectedObject is set, so it is still null for
                // any change event raised before then.
                if (_ownerChartBox != null)
                {
                    _ownerChartBox.DrawNow(false);
                }
            }
            catch (Exception ex)
            {
                // Redraw failures are logged at debug level and swallowed, so editing in the grid
                // can continue.
                LoggerHelper.LogDebug(this, ex.Message);
            }
        }

        private void SetAsDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            ((DrawingObject)PropertyEditor.SelectedObject).SaveAsDefault();
        }

        private void ResetToDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            ((DrawingObject)PropertyEditor.SelectedObject).Reset();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
