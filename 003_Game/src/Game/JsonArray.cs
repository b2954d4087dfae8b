/*
 * Java-style JSON array over an ArrayList in the form HTTP.JsonSerializer decodes and encodes.
 * Nested objects and arrays are stored as their raw Hashtable or ArrayList and wrapped in a new
 * JsonObject or JsonArray on each read. Wrappers therefore share the underlying collection, and a
 * change through one is seen through the others.
 */
using System;
using System.Collections;
using System.Globalization;

namespace javax.json
{
	public class JsonArray
	{
		public ArrayList obj;
		
		public JsonArray (ArrayList a)
		{
			obj = a;
		}

	  public string getString(int index)
	  {
			return (string) obj[index];
	  }

	  public JsonNumber getJsonNumber(int index)
	  {
		return new JsonNumber(obj[index]);
	  }

	  /// <summary>
	  /// Convert accepts whatever numeric type the decoder produced; a double is rounded to the
	  /// nearest integer with halves going to even, so 2.5 gives 2.
	  /// </summary>
	  public int getInt(int index)
	  {
            return Convert.ToInt32(obj[index], CultureInfo.InvariantCulture);
	  }

	  public bool getBoolean(int index)
	  {
			return (bool) obj[index];
	  }

	  public JsonObject getJsonObject(int index)
	  {
		return new JsonObject((Hashtable) obj[index]);
	  }

	  public JsonArray getJsonArray(int index)
	  {
		return new JsonArray((ArrayList) obj[index]);
	  }
		
	  public void add(string value)
	  {
			obj.Add (value);
	  }
		
	  public void add(int value)
	  {
			obj.Add (value);
	  }
		
	  public void add(long value)
	  {
			obj.Add (value);
	  }
		
	  public void add(bool value)
	  {
			obj.Add (value);
	  }
		
	  public void add(JsonObject value)
	  {
			obj.Add (value.obj);
	  }
		
	  public void add(JsonArray value)
	  {
			obj.Add (value.obj);
	  }

	  public int size()
	  {
            if (obj == null)
            {
                global::NGUIDebug.Log("something broke");
            }
			return obj.Count;
	  }
	  
	  public string toString()
	  {
		return HTTP.JsonSerializer.Encode(obj);
	  }
		
	  public void sort(int column)
	  {
		obj.Sort();
	 }
		
		public void remove(int index) {
			obj.RemoveAt(index);
		}
	}
}
