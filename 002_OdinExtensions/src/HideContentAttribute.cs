/*
 * Marker attribute with no data; without AttributeUsage, any target accepts it.
 */
using System;

namespace OdinExtensions
{
	public class HideContentAttribute : Attribute
	{
		public HideContentAttribute()
		{
		}
	}
}
