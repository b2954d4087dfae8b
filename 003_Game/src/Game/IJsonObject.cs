/*
 * Declares fluent builder interfaces for JSON arrays and objects: each add overload returns the
 * builder so calls can chain, and build produces the finished JsonArray or JsonObject.
 */
namespace javax.json
{
    public interface JsonArrayBuilder
    {
        JsonArrayBuilder add(string value);
        JsonArrayBuilder add(int value);
        JsonArrayBuilder add(long value);
        JsonArrayBuilder add(bool value);
        JsonArrayBuilder add(JsonObjectBuilder value);
        JsonArrayBuilder add(JsonArrayBuilder value);
        JsonArrayBuilder add(JsonObject value);
        JsonArrayBuilder add(JsonArray value);
        JsonArray build();
    }
    public interface JsonObjectBuilder
    {
        /// <summary>
        /// Object adds pair a member name with the value, where array adds only append a value.
        /// </summary>
        JsonObjectBuilder add(string name, string value);
        JsonObjectBuilder add(string name, int value);
        JsonObjectBuilder add(string name, long value);
        JsonObjectBuilder add(string name, bool value);
        JsonObjectBuilder add(string name, JsonObjectBuilder value);
        JsonObjectBuilder add(string name, JsonArrayBuilder value);
        JsonObjectBuilder add(string name, JsonObject value);
        JsonObjectBuilder add(string name, JsonArray value);
        JsonObject build();
    }
}
