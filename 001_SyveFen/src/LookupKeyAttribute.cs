using System;

/// <summary>Marks a parameter whose value is a key looked up elsewhere (not text shown as is).</summary>
[AttributeUsage(AttributeTargets.Parameter)]
public sealed class LookupKeyAttribute : Attribute
{
}
