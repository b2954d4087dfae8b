/*
 * Attribute for fields or properties that records a Type and exposes it through IListAttribute.
 */
using System;
using AdvancedInspector;

[AttributeUsage(AttributeTargets.Field|AttributeTargets.Property)]
public class DatabaseeIDTypeAttribute : Attribute, IListAttribute
{
	private Type	type;
	
	public DatabaseeIDTypeAttribute(Type type)
	{
		this.type = type;
	}
	
	public Type Type
	{
		get { return type; }
		set { type = value; }
	}
}
