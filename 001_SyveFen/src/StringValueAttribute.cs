using System;

/// <summary>
/// At most one per constructor or method, and it is inherited by overrides.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class StringValueAttribute : Attribute
{
	private string value;

	public StringValueAttribute(string value)
	{
		SetValue(value);
	}

    public string GetValue()
	{
		return value;
	}

    private void SetValue(string value)
	{
		this.value = value;
	}
}
