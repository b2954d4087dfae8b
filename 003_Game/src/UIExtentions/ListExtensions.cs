using System.Collections.Generic;

namespace UIExtentions
{
	/// <summary>
	/// Collection helpers the store screens call on lists.
	/// </summary>
	public static class ListExtensions
	{
		/// <summary>
		/// True when the list holds every element of other; an empty other gives true.
		/// </summary>
		public static bool ContainsAll<T>(this List<T> list, IEnumerable<T> other)
		{
			foreach (T item in other)
			{
				if (!list.Contains(item))
				{
					return false;
				}
			}
			return true;
		}
	}
}
