namespace CustomStrategies
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// Wraps a strategy property for the settings grid; the shown name is the localized one, or
	/// the property name when no localized text is found.
	/// </summary>
	public class LocalizedOnlyPropertyDescriptor : PropertyDescriptor
	{
		private readonly PropertyDescriptor _inner;

		public LocalizedOnlyPropertyDescriptor(PropertyDescriptor inner)
			: base(inner)
		{
			_inner = inner;
		}

		public override string DisplayName => string.IsNullOrEmpty(_inner.DisplayName) ? _inner.Name : _inner.DisplayName;

		public override Type ComponentType => _inner.ComponentType;
		public override bool IsReadOnly => _inner.IsReadOnly;
		public override Type PropertyType => _inner.PropertyType;
		public override bool CanResetValue(object component) => _inner.CanResetValue(component);
		public override object GetValue(object component) => _inner.GetValue(component);
		public override void ResetValue(object component) => _inner.ResetValue(component);
		public override void SetValue(object component, object value) => _inner.SetValue(component, value);
		public override bool ShouldSerializeValue(object component) => _inner.ShouldSerializeValue(component);
	}
}
