/*
 * Holds text styling for a UILabel: a solid or two-colour gradient fill and an optional outline.
 * The Odin Inspector shows or hides each field through the private toggle methods. ApplyProperties
 * writes these settings onto a label. When useCustom is off, it instead gives the label white text
 * with a black Outline8 effect. CopyProperties works the other way: it reads a label's current
 * look back into the settings and marks them custom.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class FontProperties
{
	public bool useCustom = false;
	
	[ShowInInspector, ShowIf("UseCustom", true)]
	public ColorType colorType;
	
	[ShowInInspector, ShowIf("UseSolidColor", true)]
	public Color solidColor;
	
	[ShowInInspector, ShowIf("UseGradient", true)]
	public Color gradientColorTop;
	
	[ShowInInspector, ShowIf("UseGradient", true)]
	public Color gradientColorBot;
	
	[ShowInInspector, ShowIf("UseCustom", true)]
	public bool outline = false;
	
	[ShowInInspector, ShowIf("UseOutline", true)]
	public Color outlineColor;
	
	/// <summary>
	/// Apply only ever turns the outline on. With useCustom set and outline false, the label keeps
	/// whatever effect style and colour it already had.
	/// </summary>
	public static void ApplyProperties(FontProperties fontProperties, UILabel label)
	{
		if (fontProperties.useCustom)
		{
			//apply color properties
			switch (fontProperties.colorType)
			{
			case ColorType.Solid:
				label.applyGradient = false;
				label.color = fontProperties.solidColor;
				break;
			case ColorType.Gradient:
				label.applyGradient = true;
				label.color = Color.white;
				label.gradientTop = fontProperties.gradientColorTop;
				label.gradientBottom = fontProperties.gradientColorBot;
				break;
			}
			
			//apply outline properties
			if (fontProperties.outline)
			{
				label.effectStyle = UILabel.Effect.Outline8;
				label.effectColor = fontProperties.outlineColor;
			}
		}
		else
		{
			label.applyGradient = false;
			label.color = Color.white;
			label.effectStyle = UILabel.Effect.Outline8;
			label.effectColor = Color.black;
		}
	}
	
	public static void CopyProperties(FontProperties fontProperties, UILabel label)
	{
		// Marking the settings custom means a later ApplyProperties uses the copied colours
		// instead of the default white text with black outline.
		fontProperties.useCustom = true;
		
		//copy color properties
		if (label.applyGradient)
		{
			fontProperties.colorType = ColorType.Gradient;
			fontProperties.gradientColorTop = label.gradientTop;
			fontProperties.gradientColorBot = label.gradientBottom;
		}
		else
		{
			fontProperties.colorType = ColorType.Solid;
			fontProperties.solidColor = label.color;
		}
		
		//copy outline properties
		if (label.effectStyle == UILabel.Effect.Outline8)
		{
			fontProperties.outline = true;
			fontProperties.outlineColor = label.effectColor;
		}
	}
	
	#region hide toggles
	/// <summary>
	/// ShowIf refers to these methods by name string, so renaming one silently breaks its field's
	/// visibility. Each of the other toggles also requires UseCustom.
	/// </summary>
	private bool UseCustom() {
		return useCustom;
	}
	
	private bool UseSolidColor() {
		return UseCustom() && colorType == ColorType.Solid;
	}
	
	private bool UseGradient() {
		return UseCustom() && colorType == ColorType.Gradient;
	}
	
	private bool UseOutline() {
		return UseCustom() && outline;
	}
	#endregion
	
	public enum ColorType
	{
		Solid,
		Gradient
	}
}
