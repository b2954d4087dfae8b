using System;

namespace OdinExtensions
{
	


	/// <summary>
	/// Draws the object expanded when it is being dran in the scene.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ExpandableAttribute : Attribute
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpandableAttribute"/> class.
		/// </summary>
		public ExpandableAttribute()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpandableAttribute"/> class.
		/// </summary>
		/// <param name="expanded">If set to <c>true</c> object is expanded.</param>
		public ExpandableAttribute(bool expanded)
		{
			// This overload never lets a caller choose ShowToStringWhenFolded, so it is set to
			// false.
			this.Expanded = expanded;
			this.ShowToStringWhenFolded = false;
			// Tells drawers that Expanded was given explicitly. With the parameterless
			// constructor, all three flags stay false.
			this.HasDefinedExpanded = true;

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OdinExtensions.ExpandableAttribute"/> class.
		/// </summary>
		/// <param name="expanded">If set to <c>true</c> expanded.</param>
		/// <param name="showToStringWhenFolded">If set to <c>true</c> show to string when folded.</param>
		public ExpandableAttribute(bool expanded, bool showToStringWhenFolded)
		{
			this.Expanded = expanded;
			this.ShowToStringWhenFolded = showToStringWhenFolded;
			this.HasDefinedExpanded = true;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// <c>true</c> expand for all.
		/// </summary>
		public bool Expanded
		{
			get;
			private set;
		}

		/// <summary>
		/// <c>true</c> expand for all.
		/// </summary>
		public bool HasDefinedExpanded
		{
			get;
			private set;
		}

		/// <summary>
		/// <c>true</c> expand for all.
		/// </summary>
		public bool ShowToStringWhenFolded
		{
			get;
			private set;
		}

		#endregion Properties
	}
}
