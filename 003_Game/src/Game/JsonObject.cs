/*
 * Java-style JSON object over a Hashtable in the form HTTP.JsonSerializer reads and writes. Nested
 * objects and arrays are kept as raw collections and rewrapped on each get.
 */
using System;
using System.Collections;
using System.Globalization;

namespace javax.json
{
	public class JsonObject
	{
		public Hashtable obj;
		
		public JsonObject (Hashtable h)
		{
			obj = h;
		}

	  /// <summary>
	  /// A missing key yields null here, 0 from getInt and a NullReferenceException from
	  /// getBoolean, because Hashtable returns null for absent keys.
	  /// </summary>
	  public string getString(string key)
	  {
			return (string) obj[key];
	  }

	  public JsonNumber getJsonNumber(string key)
	  {
		return new JsonNumber(obj[key]);
	  }

	  public int getInt(string key)
	  {
            return Convert.ToInt32(obj[key], CultureInfo.InvariantCulture);
	  }

	  public bool getBoolean(string key)
	  {
			return (bool) obj[key];
	  }

	  public JsonObject getJsonObject(string key)
	  {
		return new JsonObject((Hashtable) obj[key]);
	  }

	  public JsonArray getJsonArray(string key)
	  {
		return new JsonArray((ArrayList) obj[key]);
	  }
		
	  /// <summary>
	  /// Each put uses Hashtable.Add, so an existing key throws ArgumentException instead of being
	  /// replaced.
	  /// </summary>
	  public void put(string key, string value)
	  {
			obj.Add (key, value);
	  }
		
	  public void put(string key, int value)
	  {
			obj.Add (key, value);
	  }
		
	  public void put(string key, long value)
	  {
			obj.Add (key, value);
	  }
		
	  public void put(string key, bool value)
	  {
			obj.Add (key, value);
	  }
		
	  public void put(string key, JsonObject value)
	  {
			obj.Add (key, value.obj);
	  }
		
	  public void put(string key, JsonArray value)
	  {
			obj.Add (key, value.obj);
	  }
	  
		public bool containsKey(string key)
		{
			return obj.ContainsKey (key);
		}

		/// <summary>
		/// The names of all entries, in no set order.
		/// </summary>
		public ICollection keySet()
		{
			return obj.Keys;
		}
		
	  public string toString()
	  {
		return HTTP.JsonSerializer.Encode(obj);
	  }
		
	  /// <summary>
	  /// The error flag makes direct C# calls to ToString fail to compile, leaving toString as the
	  /// method to call.
	  /// </summary>
	  [Obsolete("this can't be called cause of cross language stuff", true)]
	  public override string ToString()
	  {
			return toString();
	  }
	}
}
