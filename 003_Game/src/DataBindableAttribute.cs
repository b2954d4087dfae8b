using System;

/// <summary>
/// Marks a class whose objects take part in data binding: their fields marked with
/// DataBindingName give the names under which they are bound.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class DataBindableAttribute : Attribute
{
}
