// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): the result base that the
// SDK's result classes kept in the game (GetDeepLinkResult) build on. The raw result is JSON; its
// top-level object becomes ResultDictionary.
using System.Collections;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public abstract class ResultBase : IResult
    {
        protected ResultBase(string result)
        {
            Hashtable json = string.IsNullOrEmpty(result) ? null : MiniJSON.jsonDecode(result) as Hashtable;
            if (json != null)
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in json)
                {
                    dictionary[(string)entry.Key] = entry.Value;
                }
                ResultDictionary = dictionary;
            }
        }

        public IDictionary<string, object> ResultDictionary { get; private set; }
    }

    public static class Utilities
    {
        /// <summary>
        /// False when the key is missing or its value is not a T.
        /// </summary>
        public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
        {
            object found;
            if (dictionary.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
