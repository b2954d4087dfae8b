/*
 * Defines the typed base for localization sources and shared implementations for sources that keep
 * their data in nested dictionaries. QUANEROSource<T> reports T through SourceType, which the
 * manager's Load uses to choose the generic addConfiguration instance; the manager then reads the
 * source through GetEnumerator for one language. The extension methods cover two layouts, id then
 * language and language then id, and each layout offers keys, a per-language enumeration, a
 * language list and single lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Localization.Sources
{
    public abstract class QUANEROSource<T> : QUANEROSourceBase
    {
        /// <summary>
        /// Yields the id and value pairs the source holds for one language; the manager copies
        /// these into its tables.
        /// </summary>
        public abstract IEnumerable<KeyValuePair<string, T>> GetEnumerator(SystemLanguage language);
        public abstract T get(SystemLanguage language, string id);
        public abstract bool tryGet(SystemLanguage language, string id, out T result);

        public override Type SourceType
        {
            get
            {
                return typeof(T);
            }
        }
    }

    public static class LocalizeDictionaryExtensions
    {
        /// <summary>
        /// Id-first layout: the outer keys are the ids themselves.
        /// </summary>
        public static ICollection<String> GetKeys<TLookupDictionary, TSourceType>(this IDictionary<String, TLookupDictionary> lookups)
            where TLookupDictionary : IDictionary<UnityEngine.SystemLanguage, TSourceType>
        {
            return lookups.Keys;
        }

        public static IEnumerable<KeyValuePair<String, TSourceType>> GetEnumerator<TLookupDictionary, TSourceType>(this IDictionary<String, TLookupDictionary> lookups, UnityEngine.SystemLanguage language)
            where TLookupDictionary : IDictionary<UnityEngine.SystemLanguage, TSourceType>
        {
            // Ids with no value in the requested language are skipped rather than yielded with a
            // default.
            foreach (var kvp in lookups)
            {
                if (kvp.Value.TryGetValue(language, out var text))
                {
                    yield return new KeyValuePair<string, TSourceType>(kvp.Key, text);
                }
            }
            yield break;
        }

        /// <summary>
        /// Lists one language per id entry, so languages repeat; for example, two ids that each
        /// have English and French give four items. The manager removes repeats when it merges
        /// languages.
        /// </summary>
        public static ICollection<SystemLanguage> GetLanguages<TLookupDictionary, TSourceType>(this IDictionary<String, TLookupDictionary> lookups)
            where TLookupDictionary : IDictionary<UnityEngine.SystemLanguage, TSourceType>
        {
            return lookups.SelectMany(x => x.Value.Select(y => y.Key)).ToList();
        }

        /// <summary>
        /// Returns default when either the id or the language is missing.
        /// </summary>
        public static TSourceType get<TLookupDictionary, TSourceType>(this IDictionary<String, TLookupDictionary> lookups, UnityEngine.SystemLanguage language, string id)
            where TLookupDictionary : IDictionary<UnityEngine.SystemLanguage, TSourceType>
        {
            if (lookups.TryGetValue(id, out var lookup))
            {
                if (lookup.TryGetValue(language, out var result))
                {
                    return result;
                }
            }
            return default(TSourceType);
        }

        public static bool tryGet<TLookupDictionary, TSourceType>(this IDictionary<String, TLookupDictionary> lookups, UnityEngine.SystemLanguage language, string id, out TSourceType result)
            where TLookupDictionary : IDictionary<UnityEngine.SystemLanguage, TSourceType>
        {
            // result is reset to default before the lookups, and a failed inner TryGetValue also
            // leaves it at default.
            result = default(TSourceType);
            if (lookups.TryGetValue(id, out var lookup))
            {
                if (lookup.TryGetValue(language, out result))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Language-first layout: ids are gathered from every language, so an id present in two
        /// languages appears twice.
        /// </summary>
        public static ICollection<string> GetKeys<TLookupDictionary, TSourceType>(this IDictionary<UnityEngine.SystemLanguage, TLookupDictionary> lookups)
            where TLookupDictionary : IDictionary<string, TSourceType>
        {
            return lookups.SelectMany(x => x.Value.Select(y => y.Key)).ToList();
        }

        public static IEnumerable<KeyValuePair<string, TSourceType>> GetEnumerator<TLookupDictionary, TSourceType>(this IDictionary<UnityEngine.SystemLanguage, TLookupDictionary> lookups,UnityEngine.SystemLanguage language)
            where TLookupDictionary : IDictionary<string, TSourceType>
        {
            // Because Keys can repeat, an id present in several languages is yielded that many
            // times for the requested language, each time with the same value; the manager's
            // dictionary write collapses the repeats.
            var Keys = lookups.GetKeys<TLookupDictionary, TSourceType>();
            foreach (string key in Keys)
            {
                if (lookups.TryGetValue(language, out var lookup) && lookup.TryGetValue(key, out var text))
                {
                    yield return new KeyValuePair<string, TSourceType>(key, text);
                }

            }
            yield break;
        }

        /// <summary>
        /// The outer keys are the languages, each listed once.
        /// </summary>
        public static ICollection<SystemLanguage> GetLanguages<TLookupDictionary, TSourceType>(this IDictionary<UnityEngine.SystemLanguage, TLookupDictionary> lookups)
            where TLookupDictionary : IDictionary<string, TSourceType>
        {
            return lookups.Keys;
        }

        /// <summary>
        /// Looks up the language table first, then the id, and returns default if either is
        /// missing.
        /// </summary>
        public static TSourceType get<TLookupDictionary, TSourceType>(this IDictionary<UnityEngine.SystemLanguage, TLookupDictionary> lookups, UnityEngine.SystemLanguage language, string id)
            where TLookupDictionary : IDictionary<string, TSourceType>
        {
            if (lookups.TryGetValue(language, out var lookup))
            {
                if (lookup.TryGetValue(id, out var result))
                {
                    return result;
                }
            }
            return default(TSourceType);
        }

        /// <summary>
        /// Same contract as the id-first tryGet, with the order of the two lookups swapped.
        /// </summary>
        public static bool tryGet<TLookupDictionary, TSourceType>(this IDictionary<UnityEngine.SystemLanguage, TLookupDictionary> lookups, UnityEngine.SystemLanguage language, string id, out TSourceType result)
            where TLookupDictionary : IDictionary<string, TSourceType>
        {
            result = default(TSourceType);
            if (lookups.TryGetValue(language, out var lookup))
            {
                if (lookup.TryGetValue(id, out result))
                {
                    return true;
                }
            }
            return false;
        }
    }

}
