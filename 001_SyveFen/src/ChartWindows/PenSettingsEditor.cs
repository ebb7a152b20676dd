/*
 * Property grid editor for PenSettings values: ResolveEditor binds this control's Settings
 * property two-way to the grid item's Value and returns the control itself, so edits made through
 * its XAML flow back to the edited property.
 */
using SyveFen;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace ChartWindows
{
    public sealed partial class PenSettingsEditor : UserControl, ITypeEditor
    {
        public PenSettingsEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindsTwoWayByDefault makes bindings to Settings two-way unless a binding says otherwise.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            "Settings",
            typeof(PenSettings),
            typeof(PenSettingsEditor),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PenSettings Settings
        {
            get => (PenSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            // The validation flags turn setter exceptions and data errors from the item into
            // binding validation errors.
            var binding = new Binding("Value")
            {
                Source = propertyItem,
                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                Mode = BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, SettingsProperty, binding);
            return this;
        }
    }
}
