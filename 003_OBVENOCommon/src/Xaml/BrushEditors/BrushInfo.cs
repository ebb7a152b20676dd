/*
 * Holds one brush setting that can be bound to an element property, persisted through a data
 * contract and reset to the element's styled default. Only Custom and BrushData are serialized,
 * and the Brush is rebuilt from the stored XAML text on first read. Bind records the element type
 * and property that ResetBrush needs to look up the default.
 */
namespace OBVENO.Common.Xaml.BrushEditors
{
	using System;
	using System.ComponentModel;
	using System.Runtime.Serialization;
	using System.Windows;
	using System.Windows.Media;

	[DataContractAttribute]
	public class BrushInfo : INotifyPropertyChanged
	{
		private Brush _brush;
		private string _brushData;
		private bool _custom;
		private Type _type;
		private DependencyProperty _property;

		[IgnoreDataMember]
		public Brush Brush
		{
			get
			{
				// Parsing waits until the first read, and later BrushData text is ignored once
				// _brush is set.
				if (_brush == null && (_brushData != null))
				{
					_brush = _brushData.DeserializeBrush();
				}

				return _brush;
			}
			set
			{
				// Brushes that compare equal by value are skipped, so bound elements are not
				// notified of an unchanged look.
				if (BrushHelper.IsEqual(_brush, value))
					return;

				_brush = value;
				OnPropertyChanged("Brush");
			}
		}

		[DataMember]
		public bool Custom
		{
			get { return _custom; }
			set
			{
				if (_custom == value)
					return;

				_custom = value;
				OnPropertyChanged("Custom");
				ResetBrush();
			}
		}

		[DataMember]
		public string BrushData
		{
			get { return Brush.Serialize(); }
			set { _brushData = value; }
		}

		public void Bind(FrameworkElement element, DependencyProperty property)
		{
			if (element == null)
				throw new ArgumentNullException("element");
			if (property == null)
				throw new ArgumentNullException("property");

			_type = element.GetType();
			_property = property;

			element.SetBinding(property, this, "Brush");
		}

		public void ResetBrush()
		{
			// Needs Bind to have run first; a fresh element with the application's style for its
			// type yields the default value.
			if (_custom || _type == null)
				return;

			// build element
			var fe = (FrameworkElement)Activator.CreateInstance(_type);
			// set style
			fe.Style = (Style)Application.Current.TryFindResource(_type);
			// copy brush
			Brush = (Brush)fe.GetValue(_property);
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
