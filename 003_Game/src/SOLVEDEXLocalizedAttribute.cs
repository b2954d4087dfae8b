using System;

/// <summary>
/// Marks a serialized string field whose value is a localization key.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SOLVEDEXLocalizedAttribute : Attribute
{
}
