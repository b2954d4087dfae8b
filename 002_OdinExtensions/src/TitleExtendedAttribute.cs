/*
 * Holds the settings for one title as an attribute whose properties stay settable after
 * construction. Several can stack on one member, derived members inherit them, and Odin applies
 * them to a list itself rather than to each element.
 */
using System;
using Sirenix.OdinInspector;

namespace OdinExtensions
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	[DontApplyToListElements]
	public class TitleExtendedAttribute : Attribute
	{
		/// <summary>
		/// Only the title is required; the defaults give a bold, left-aligned title with a
		/// horizontal line.
		/// </summary>
		public TitleExtendedAttribute(string title, string subtitle = null, TitleAlignments titleAlignment = TitleAlignments.Left, bool horizontalLine = true, bool bold = true, int fontSize = 0, int subFontSize = 0)
		{
			// A null title is stored as the literal text "null", so the constructor never leaves
			// Title null.
			this.Title = title ?? "null";
			this.Subtitle = subtitle;
			this.Bold = bold;
			this.TitleAlignment = titleAlignment;
			this.HorizontalLine = horizontalLine;
			this.FontSize = fontSize;
			this.SubFontSize = subFontSize;
		}

		public string Title { get; set; }

		public string Subtitle { get; set; }

		public bool Bold { get; set; }

		public bool HorizontalLine { get; set; }

		public TitleAlignments TitleAlignment { get; set; }

		public int FontSize { get; set; }

		public int SubFontSize { get; set; }
	}
}
