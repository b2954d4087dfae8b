/*
 * Holds a JSON string and decodes it with HTTP.JsonSerializer only when readObject or readArray
 * runs, decoding again on each call. The top-level value must match the method used, or the cast
 * throws.
 */
namespace javax.json
{
	//http://www.ietf.org/rfc/rfc4627.txt
  public class JsonReader 
  {
		protected string json;

		private JsonReader (string json)
		{
			this.json = json;
		}

		public static JsonReader createReader(string json)
		{
			return new JsonReader (json);
		}

		public JsonObject readObject()
		{
			return new JsonObject ((System.Collections.Hashtable)HTTP.JsonSerializer.Decode(json));
		}

		public JsonArray readArray()
		{
			return new JsonArray ((System.Collections.ArrayList)HTTP.JsonSerializer.Decode(json));
		}
	}
}
