// Stand-in for MiniJSON (the small public-domain JSON script bundled with Prime31 plugins):
// JSON text to and from Hashtable (objects), ArrayList (arrays), double (numbers), string, bool
// and null.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class MiniJSON
{
    /// <summary>
    /// Null when the text is not JSON.
    /// </summary>
    public static object jsonDecode(string json)
    {
        if (json == null)
        {
            return null;
        }
        try
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return fromElement(document.RootElement);
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Dictionaries become objects, other collections arrays; values that are none of the JSON
    /// kinds are written as their string.
    /// </summary>
    public static string jsonEncode(object json)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                write(writer, json);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    static object fromElement(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                Hashtable table = new Hashtable();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    table[property.Name] = fromElement(property.Value);
                }
                return table;
            case JsonValueKind.Array:
                ArrayList list = new ArrayList();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    list.Add(fromElement(item));
                }
                return list;
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                return element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }

    static void write(Utf8JsonWriter writer, object value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
        }
        else if (value is string)
        {
            writer.WriteStringValue((string)value);
        }
        else if (value is bool)
        {
            writer.WriteBooleanValue((bool)value);
        }
        else if (value is IDictionary)
        {
            writer.WriteStartObject();
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                writer.WritePropertyName(entry.Key.ToString());
                write(writer, entry.Value);
            }
            writer.WriteEndObject();
        }
        else if (value is IEnumerable)
        {
            writer.WriteStartArray();
            foreach (object item in (IEnumerable)value)
            {
                write(writer, item);
            }
            writer.WriteEndArray();
        }
        else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong)
        {
            writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }
        else if (value is float || value is double || value is decimal)
        {
            writer.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }
        else
        {
            writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
