using UnityEngine;

namespace OdinExtensions
{
	/// <summary>
	/// Defines a specific name and comment for someting.
	/// </summary>
	public class Description
	{
		#region Fields

		/// <summary>
		/// Empty-string defaults mean the properties are not null unless a caller passes null into
		/// the full constructor.
		/// </summary>
		private string name = "";
		private string comment = "";
		private string url = "";
		/// <summary>
		/// Stays null when no icon is given, so drawers have to check it before use.
		/// </summary>
		private Texture icon;
		/// <summary>
		/// Color.clear is the "no colour" default that every overload without a colour argument
		/// passes.
		/// </summary>
		private Color color = Color.clear;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the name of the description.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get { return name; } }

		/// <summary>
		/// Gets the comment of the description.
		/// </summary>
		/// <value>The comment.</value>
		public string Comment { get { return comment; } }

		/// <summary>
		/// Gets the URL of the description.
		/// </summary>
		/// <value>The URL.</value>
		public string URL { get { return url; } }

		/// <summary>
		/// May be null, because every overload without a Texture argument passes null.
		/// </summary>
		public Texture Icon { get { return icon; } }

		/// <summary>
		/// Color.clear when the description was built without a colour.
		/// </summary>
		public Color Color { get { return color; } }
		#endregion

		#region Constructor

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		public Description(string name) : this(name, "", "", null, Color.clear)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		public Description(string name, Texture icon) : this(name, "", "", icon, Color.clear)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		public Description(string name, Color color) : this(name, "", "", null, color)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		public Description(string name, Texture icon, Color color) : this(name, "", "", icon, color)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		public Description(string name, string comment) : this(name, comment, "", null, Color.clear)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		public Description(string name, string comment, Texture icon) : this(name, comment, "", icon, Color.clear)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		public Description(string name, string comment, Color color) : this(name, comment, "", null, color)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		public Description(string name, string comment, Texture icon, Color color) : this(name, comment, "", icon, color)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		/// <param name="url">URL.</param>
		public Description(string name, string comment, string url) : this(name, comment, url, null, Color.clear)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		/// <param name="url">URL.</param>
		public Description(string name, string comment, string url, Texture icon) : this(name, comment, url, icon, Color.clear)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		/// <param name="url">URL.</param>
		public Description(string name, string comment, string url, Color color) : this(name, comment, url, null, color)
		{
		}

		/// <summary>
		/// Create a description with a name and an optional comment.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="comment">Comment.</param>
		/// <param name="url">URL.</param>
		public Description(string name, string comment, string url, Texture icon, Color color)
		{
			// Every other overload chains here with "" for missing strings, null for the icon and
			// Color.clear for the colour.
			this.name = name;
			this.comment = comment;
			// Any string is stored as given; the value is never checked to be a well-formed URL.
			this.url = url;
			this.icon = icon;
			this.color = color;
		}

		#endregion
	}
}
