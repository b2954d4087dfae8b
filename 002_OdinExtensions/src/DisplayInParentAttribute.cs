using System;

namespace OdinExtensions
{
	/// <summary>
	/// Marks a member for drawing through a ToolboxMemberCollectionDrawer; it has no settings of
	/// its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	/// <summary>
	/// Draws the field / method via a ToolboxMemberCollectionDrawer
	/// </summary>
	public class DisplayInParentAttribute : Attribute
	{
		public DisplayInParentAttribute()
		{
		}
	}
}
