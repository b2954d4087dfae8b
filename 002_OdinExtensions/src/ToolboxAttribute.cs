using System;

namespace OdinExtensions
{

	/// <summary>
	/// Draws the field / method contents iside of a Toolbox window specified by the title.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ToolboxAttribute : Attribute
	{
		/// <summary>
		/// The title, if any, of the toolbox
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// The MemberName, of the member to draw; 
		/// </summary>
		public string MemberName { get; set; }

		/// <summary>
		/// If the content of the toolbox will be drawn as a string.
		/// </summary>
		public bool DrawAsString { get; set; }

		/// <summary>
		/// If the content of the toolbox can be dynamically changed.
		/// </summary>
		public bool IsDynamic { get; set; }

		/// <summary>
		/// The width of the window, if a specific width is required.
		/// </summary>
		public int WindowWidth { get; set; }

		/// <summary>
		/// The height of the window, if a specific height is required.
		/// </summary>
		public int WindowHeight { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolboxAttribute"/> class.
		/// </summary>
		public ToolboxAttribute()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolboxAttribute"/> class.
		/// </summary>
		/// <param name="Title">Title.</param>
		/// <param name="MemberName">Member name.</param>
		public ToolboxAttribute(string Title, string MemberName)
		{
			// The parameter names shadow the properties, so "this." is needed here; without it
			// each parameter would just be assigned to itself.
			this.Title = Title;
			this.MemberName = MemberName;
		}
	}
}
