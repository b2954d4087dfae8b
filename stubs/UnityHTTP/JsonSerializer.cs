// Stand-in for the HTTP library's JSON helper (namespace HTTP, UnityHTTP): JSON text or UTF-8
// bytes to Hashtable/ArrayList values and back, the same mapping as MiniJSON.
using System.Text;

namespace HTTP
{
    public static class JsonSerializer
    {
        public static object Decode(string json)
        {
            return MiniJSON.jsonDecode(json);
        }

        public static object Decode(byte[] json)
        {
            return json == null ? null : MiniJSON.jsonDecode(Encoding.UTF8.GetString(json));
        }

        public static string Encode(object json)
        {
            return MiniJSON.jsonEncode(json);
        }
    }
}
