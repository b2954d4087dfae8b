using System;
using UnityEngine;
using AdvancedInspector;

// intended for use with floats that need to be displayed as integers
// this will display the value times some positive integer in the editor
// when the user changes that, it will calculate the float value to store 
// positive integer must be passed into the constructor
[AttributeUsageAttribute(AttributeTargets.Field | AttributeTargets.Property)]
public class IntFloatAttribute : System.Attribute
{
	/// <summary>
	/// Stored as an int, so the float setter truncates. For example, 2.7 becomes 2.
	/// </summary>
	int multiplier;

	public IntFloatAttribute(int multiplier)
	{
		this.multiplier = multiplier;
	}

	public float Multiplier
	{ 
		get { return multiplier; }
		set { multiplier = (int)value; }
	}

}
