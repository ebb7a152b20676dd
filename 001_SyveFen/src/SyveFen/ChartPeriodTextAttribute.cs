using System;

/// <summary>Text a chart period is shown as instead of its member name.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ChartPeriodTextAttribute : Attribute
{
    public ChartPeriodTextAttribute(string text) { Text = text; }

    public string Text { get; }
}
