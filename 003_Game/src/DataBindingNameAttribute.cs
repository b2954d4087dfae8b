using System;

/// <summary>
/// Marks the field or property whose value is the name an object of a data-bindable class is bound
/// under.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DataBindingNameAttribute : Attribute
{
}
