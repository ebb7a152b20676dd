/// <summary>
/// Two attributes that keep the values given to their constructors and expose them only through
/// getters. MethodInfoAttribute, for methods, holds a label and an enabled flag, while
/// SupportedTypesAttribute, for classes, wraps one type in an array.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = true,
Inherited = true)]
public sealed class MethodInfoAttribute : System.Attribute
{
	private string label;
	private bool enabled;

	public MethodInfoAttribute([LookupKey] string value, bool enabled)
	{
		SetLabel(value);
		SetEnabled(enabled);
	}
	public string GetLabel()
	{
		return label; 
	}
	private void SetLabel(string value)
	{
		label = value;
	}
	public bool IsEnabled()
	{
		return enabled;
	}
	private void SetEnabled(bool value)
	{
		enabled = value;
	}
}

/// <summary>
/// Applied to itself, naming System.Attribute as its one target type.
/// </summary>
[SupportedTypes(typeof(System.Attribute))]
[System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true,
Inherited = true)]
public sealed class SupportedTypesAttribute : System.Attribute
{
	private System.Type[] targetTypes;
	public SupportedTypesAttribute(System.Type value) { SetValue(new System.Type[] { value }); }
	/// <summary>
	/// Returns the stored array itself, which holds exactly one type.
	/// </summary>
	public System.Type[] GetTargetTypes() { return targetTypes; }
	private void SetValue(System.Type[] value) { targetTypes = value; }
}
