/// <summary>An enum value with the text it is shown as.</summary>
public sealed class EnumValueItem
{
    public EnumValueItem(object value, string description)
    {
        Value = value;
        Description = description;
    }

    public object Value { get; }

    public string Description { get; }
}
