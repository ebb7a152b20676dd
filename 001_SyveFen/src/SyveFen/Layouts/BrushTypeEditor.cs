using System.Windows;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace OBVENO.Common.Xaml.BrushEditors
{
    /// <summary>Edits a brush property in the property grid with the common BrushEditor.</summary>
    public class BrushTypeEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var editor = new BrushEditor();
            editor.SetBinding(BrushEditor.BrushProperty, new Binding("Value") { Source = propertyItem, Mode = BindingMode.TwoWay });
            return editor;
        }
    }
}
