/*
 * Adds list helpers: add only when no equal item is already present, and count the items equal to
 * a given value.
 */
using System.Collections.Generic;

public static class ListExtensions
{
	public static bool AddUnique<T>( this List<T> list, T item )
	{
		if( list.Contains( item ) ) return false;
		list.Add( item );
		return true;
	}

	public static int CountItems<T>( this List<T> list, T item )
	{
		int counter = 0;
		for( int index = 0; index < list.Count; ++index )
		{
			// Equals is called on each element, so a null element in a list of a reference type
			// throws.
			if( list[index].Equals( item ) ) ++counter;
		}

		return counter;
	}
}
