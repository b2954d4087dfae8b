/*
 * Fluent builders for JsonArray and JsonObject. Each builder owns one value created empty in its
 * constructor; every add writes into it and returns the builder for chaining. build returns that
 * same instance, so adds made after build still change it.
 */
using System.Collections;

namespace javax.json
{
	public class JsonBuilderFactory
	{
		public JsonBuilderFactory()
		{
		}
		
		public JsonArrayBuilder createArrayBuilder()
		{
			return new JsonArrayBuilderImplementation();
		}
		
		public JsonObjectBuilder createObjectBuilder()
		{
			return new JsonObjectBuilderImplementation();
		}
		
		/// <summary>
		/// Builder over a single JsonArray; it is nested and private, so callers reach it only
		/// through createArrayBuilder.
		/// </summary>
		class JsonArrayBuilderImplementation : JsonArrayBuilder
		{
			JsonArray json;
			
			public JsonArrayBuilderImplementation ()
			{
				json = new JsonArray(new ArrayList());
			}

			public JsonArrayBuilder add(string value)
			{
				json.add(value);
				return this;
			}
			
			public JsonArrayBuilder add(int value)
			{
				json.add(value);
				return this;
			}
			
			public JsonArrayBuilder add(long value)
			{
				json.add(value);
				return this;
			}
			
			public JsonArrayBuilder add(bool value)
			{
				json.add(value);
				return this;
			}
			
			/// <summary>
			/// The nested builder is built at this point and its collection is stored, so later
			/// adds to that builder also appear inside this array.
			/// </summary>
			public JsonArrayBuilder add(JsonObjectBuilder value)
			{
				json.add(value.build());
				return this;
			}
			
			public JsonArrayBuilder add(JsonArrayBuilder value)
			{
				json.add(value.build());
				return this;
			}
			
			public JsonArrayBuilder add(JsonObject value)
			{
				json.add(value);
				return this;
			}
			
			public JsonArrayBuilder add(JsonArray value)
			{
				json.add(value);
				return this;
			}

			public JsonArray build()
			{
				return json;
			}			
		}
		
		class JsonObjectBuilderImplementation : JsonObjectBuilder
		{
			JsonObject json;

			public JsonObjectBuilderImplementation()
			{
				json = new JsonObject(new Hashtable());
			}

			/// <summary>
			/// Names go through JsonObject.put, which uses Hashtable.Add, so adding the same name
			/// twice throws ArgumentException.
			/// </summary>
			public JsonObjectBuilder add(string name, string value)
			{
				json.put(name, value);
				return this;
			}

			public JsonObjectBuilder add(string name, int value)
			{
				json.put(name, value);
				return this;
			}

			public JsonObjectBuilder add(string name, long value)
			{
				json.put(name, value);
				return this;
			}

			public JsonObjectBuilder add(string name, bool value)
			{
				json.put(name, value);
				return this;
			}

			public JsonObjectBuilder add(string name, JsonObjectBuilder value)
			{
				json.put(name, value.build());
				return this;
			}

			public JsonObjectBuilder add(string name, JsonArrayBuilder value)
			{
				json.put(name, value.build());
				return this;
			}

			public JsonObjectBuilder add(string name, JsonObject value)
			{
				json.put(name, value);
				return this;
			}

			public JsonObjectBuilder add(string name, JsonArray value)
			{
				json.put(name, value);
				return this;
			}
			
			/// <summary>
			/// Calling build twice returns the same object, not a copy.
			/// </summary>
			public JsonObject build()
			{
				return json;
			}
		}
	}
}
