/*
 * Adds extension methods that turn a Hashtable or a string dictionary into JSON, and turn JSON
 * text back into an ArrayList or a Hashtable.
 */
using System.Collections;
using System.Collections.Generic;
using BELMEVEL;

namespace BELMEVEL
{
	public static class MiniJsonExtensions
	{
		public static string toJson( this Hashtable obj )
		{
			return MiniJSON.jsonEncode( obj );
		}

		public static string toJson( this Dictionary<string, string> obj )
		{
			return MiniJSON.jsonEncode( obj );
		}

		public static ArrayList arrayListFromJson( this string json )
		{
			// The `as` cast gives null when the decoded root is some other type, such as a JSON
			// object.
			return MiniJSON.jsonDecode( json ) as ArrayList;
		}

		public static Hashtable hashtableFromJson( this string json )
		{
			return MiniJSON.jsonDecode( json ) as Hashtable;
		}
	}
}
