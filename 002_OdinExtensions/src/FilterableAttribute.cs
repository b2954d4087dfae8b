using System;
using System.Collections.Generic;

namespace OdinExtensions
{
	/// <summary>
	/// There is no AttributeUsage, so this can be applied to any target. The Filter name identifies
	/// the string used for filtering.
	/// </summary>
	public class FilterableAttribute : Attribute
	{
		/// <summary>
		/// Gets or sets the filter for the attribute.  This is the name of the string that can be applied to a given class, list, or field for filtering.
		/// </summary>
		/// <value>The filter.</value>
		public string Filter
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="OdinExtensions.FilterableAttribute"/> filter contents.  This applies to containers.
		/// </summary>
		/// <value><c>true</c> if filter contents; otherwise, <c>false</c>.</value>
		public bool FilterContents
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether children should be included in the filter or not based upon their parent's inclusion.  For example, when using a sub list as the foundation of a filter
		/// should or should not the parent automatically be filtered.
		/// </summary>
		/// <value><c>true</c> if include children; otherwise, <c>false</c>.</value>
		public bool IncludeChildren
		{
			get;
			set;
		}


		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="OdinExtensions.FilterableAttribute"/> show children.
		/// </summary>
		/// <value><c>true</c> if show children; otherwise, <c>false</c>.</value>
		public bool ShowChildren
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the tags associated with the filter.   
		/// Generally, this is used with non-filterable sub-objects to group them together.
		/// THe idea is that if any child in a group is filterable, the entire group is kept in the list.
		/// </summary>
		/// <value>The tags.</value>
		public List<string> Tags
		{
			get;
			set;
		}

		/// <summary>
		/// With no arguments the filter name is "$filter". The "$" prefix is taken literally by
		/// this class; its meaning is left to the drawer.
		/// </summary>
		public FilterableAttribute() : this("$filter") { }

		public FilterableAttribute(string filter) : this(filter, false, true, true) { }

		/// <summary>
		/// This overload is chosen for a call with tags and applies the same defaults as the
		/// single-argument form.
		/// </summary>
		public FilterableAttribute(string filter, params string[] tags) : this(filter, false, true, true, tags) { }

		public FilterableAttribute(string filter, bool filterContents = false, bool includeChildren = true, bool showChildren = true, params string[] tags)
		{
			Filter = filter;
			FilterContents = filterContents;
			IncludeChildren = includeChildren;
			ShowChildren = showChildren;

			// Tags stays null when no tags are given, so readers must check for null rather than
			// for an empty list.
			if (tags != null && tags.Length > 0)
			{
				// The array is copied into a new list, so later changes to the params array do not
				// affect Tags.
				Tags = new List<string>(tags);
			}
		}
	}
}
