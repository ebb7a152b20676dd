// Stand-in for Xceed.Wpf.Toolkit (not served): the attributes, editors and controls SyveFen uses, as plain WPF controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Primitives")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid.Attributes")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid.Editors")]

namespace Xceed.Wpf.Toolkit.Primitives
{
    public class UpDownBase<T> : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((UpDownBase<T>)d).OnValueChanged(e)));
        public T Value { get => (T)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public T Minimum { get; set; }
        public T Maximum { get; set; }
        public T Increment { get; set; }
        public event RoutedPropertyChangedEventHandler<object> ValueChanged;
        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e) =>
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
    }
}

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int?> { }
    public class DoubleUpDown : UpDownBase<double?> { }
    public class DecimalUpDown : UpDownBase<decimal?> { }
    public class DateTimePicker : UpDownBase<DateTime?> { }
    public class WatermarkTextBox : TextBox { public object Watermark { get; set; } }
    public class CheckListBox : ListBox { }
    public static class MessageBox
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon) =>
            System.Windows.MessageBox.Show(text, caption, button, icon);
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = true)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order) { }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class ExpandableObjectAttribute : Attribute { }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor { }
    /// <summary>The colour editor named by a property's Editor attribute.</summary>
    public class ColorEditor : ITypeEditor { }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>One row of the grid: the edited object's property.</summary>
    public class PropertyItem : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(PropertyItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    }
    public class PropertyDefinition { public IList TargetProperties { get; set; } }
    public class PropertyDefinitionCollection : ObservableCollection<PropertyDefinition> { }
    public class PropertyValueChangedEventArgs : RoutedEventArgs { }
    public delegate void PropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);
    public class PropertyGrid : Control
    {
        public static readonly RoutedEvent PropertyValueChangedEvent = EventManager.RegisterRoutedEvent("PropertyValueChanged", RoutingStrategy.Bubble, typeof(PropertyValueChangedEventHandler), typeof(PropertyGrid));
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid));
        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }
        public PropertyDefinitionCollection PropertyDefinitions { get; } = new PropertyDefinitionCollection();
        public bool ShowTitle { get; set; }
        public bool IsCategorized { get; set; }
        public bool ShowSummary { get; set; }
        public bool ShowSearchBox { get; set; }
        public bool ShowSortOptions { get; set; }
        public bool ShowAdvancedOptions { get; set; }
        /// <summary>Re-reads the shown values from the selected object.</summary>
        public void Update() { var o = SelectedObject; SelectedObject = null; SelectedObject = o; }
        public bool AutoGenerateProperties { get; set; } = true;
        public event PropertyValueChangedEventHandler PropertyValueChanged { add => AddHandler(PropertyValueChangedEvent, value); remove => RemoveHandler(PropertyValueChangedEvent, value); }
    }
}
