/*
 * Loads localized values from typed source assets into in-memory tables and answers key lookups
 * against them. On enable, the startup sources go to Load, which uses reflection to call a generic
 * addConfiguration for each source's value type. That call fixes the active language once and
 * copies the source's entries for that language into readyValues under a configuration name.
 * Lookups search those tables from the most recently added source backwards, so later sources
 * shadow earlier ones, and outside play mode they always return the default. The helper struct
 * forwards lookups to a referenced manager asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;

using Localization.Sources;

namespace Localization
{
    [CreateAssetMenu]
    public class QUANEROLocalizationManager : ScriptableObject
    {
        /// <summary>
        /// Maps each SystemLanguage to a two-letter code; several values share a code, such as the
        /// three Chinese entries all giving "zh", and Unknown maps to "UNKNOWN".
        /// </summary>
        private static Dictionary<SystemLanguage, string> LanguageMap = new Dictionary<SystemLanguage, string>(SystemLanguageComparer.Instance) {
            { SystemLanguage.Afrikaans, "af" },
            { SystemLanguage.Arabic, "ar" },
            { SystemLanguage.Basque, "eu" },
            { SystemLanguage.Belarusian, "be" },
            { SystemLanguage.Bulgarian, "bg" },
            { SystemLanguage.Catalan, "ca" },
            { SystemLanguage.Chinese, "zh" },
            { SystemLanguage.ChineseSimplified, "zh" },
            { SystemLanguage.ChineseTraditional, "zh" },
            { SystemLanguage.Czech, "cs" },
            { SystemLanguage.Danish, "da" },
            { SystemLanguage.Dutch, "nl" },
            { SystemLanguage.English, "en" },
            { SystemLanguage.Estonian, "et" },
            { SystemLanguage.Faroese, "fo" },
            { SystemLanguage.Finnish, "fi" },
            { SystemLanguage.French, "fr" },
            { SystemLanguage.German, "de" },
            { SystemLanguage.Greek, "el" },
            { SystemLanguage.Hebrew, "he" },
            { SystemLanguage.Hungarian, "hu" },
            { SystemLanguage.Icelandic, "is" },
            { SystemLanguage.Indonesian, "id" },
            { SystemLanguage.Italian, "it" },
            { SystemLanguage.Japanese, "ja" },
            { SystemLanguage.Korean, "ko" },
            { SystemLanguage.Latvian, "lv" },
            { SystemLanguage.Lithuanian, "lt" },
            { SystemLanguage.Norwegian, "nb" },
            { SystemLanguage.Polish, "pl" },
            { SystemLanguage.Portuguese, "pt" },
            { SystemLanguage.Romanian, "ro" },
            { SystemLanguage.Russian, "ru" },
            { SystemLanguage.SerboCroatian, "hr" },
            { SystemLanguage.Slovak, "sk" },
            { SystemLanguage.Slovenian, "sl" },
            { SystemLanguage.Spanish, "es" },
            { SystemLanguage.Swedish, "sv" },
            { SystemLanguage.Thai, "th" },
            { SystemLanguage.Turkish, "tr" },
            { SystemLanguage.Ukrainian, "uk" },
            { SystemLanguage.Vietnamese, "vi" },
            { SystemLanguage.Unknown, "UNKNOWN" }
        };

        /// <summary>
        /// Built by the static constructor from LanguageMap; where codes repeat, a later assignment
        /// overwrites the earlier one, so "zh" maps back to a single enum value.
        /// </summary>
        private static Dictionary<string, SystemLanguage> LanguageMapReverse = new Dictionary<string, SystemLanguage>();
        static QUANEROLocalizationManager()
        {
            foreach (KeyValuePair<SystemLanguage, string> pair in LanguageMap)
            {
                LanguageMapReverse[pair.Value] = pair.Key;
            }
        }
        /// <summary>
        /// Any code not in the reverse map falls back to English; for example "xx" yields
        /// SystemLanguage.English.
        /// </summary>
        public static SystemLanguage GetLanguage(string l)
        {
            SystemLanguage res;
            if (!LanguageMapReverse.TryGetValue(l, out res))
            {
                res = SystemLanguage.English;
            }
            return res;
        }

        /// <summary>
        /// Enum values missing from LanguageMap fall back to "en".
        /// </summary>
        public static string GetLanguage(SystemLanguage l)
        {
            string res;
            if (!LanguageMap.TryGetValue(l, out res))
            {
                res = "en";
            }
            return res;
        }


        /// <summary>
        /// Configuration name used for the startup sources and for the addConfiguration overload
        /// that takes no name.
        /// </summary>
        public const string STARTUP_DATA_NAME = "start";

        [AssetsOnly, HideInPlayMode] [ValidateInput("CheckDuplicateSources", "Do not include duplicate QUANERO Sources", InfoMessageType.Error)]
        public List<QUANEROSourceBase> startupSources = new List<QUANEROSourceBase>();

        /// <summary>
        /// Keyed first by the source's value type, then by configuration name; each list entry
        /// holds one source's key-to-value pairs for the current language, in the order the sources
        /// were added.
        /// </summary>
        [HideInEditorMode, ShowInInspector]
        Dictionary<Type, Dictionary<String, List<Dictionary<string, object>>>> readyValues = new Dictionary<Type, Dictionary<string, List<Dictionary<string, object>>>>();

        /// <summary>
        /// Unknown means not yet chosen; OnEnable resets it, and the first addConfiguration after
        /// that fixes it for every later load.
        /// </summary>
        [DisableInPlayMode]
        SystemLanguage currentLanguage = SystemLanguage.Unknown;

        public List<SystemLanguage> SupportedLanguages
        {
            // Union of all startup source languages, with repeats removed, ordered by enum value.
            get { return startupSources.SelectMany(x => x.Languages).Distinct().OrderBy(x => x).ToList(); }
        }

        /// <summary>
        /// Odin's ValidateInput calls this by name; it compares every pair, returns false on the
        /// first repeated entry, and returns true for an empty list.
        /// </summary>
        private static bool CheckDuplicateSources(List<QUANEROSourceBase> sources)
        {
            for (var i = 0; i < sources.Count; i++)
            {
                for (var j = i + 1; j < sources.Count; j++)
                {
                    if (sources[i] == sources[j])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Matches the untyped addConfiguration overload, so a closed generic instance can be bound
        /// to this object and called without knowing the value type at compile time.
        /// </summary>
        delegate void AddConfigurationFunction(string name, QUANEROSourceBase[] untypedSources, bool replace);

        #region Type based define + undefine
        /// <summary>
        /// Entry point for Load: converts the base-typed array to a typed one and defers to the
        /// public overload. Array.Copy throws InvalidCastException for an element that is not a
        /// QUANEROSource&lt;TSourceType&gt;; null elements copy through and are skipped later.
        /// </summary>
        void addConfiguration<TSourceType>(string name, QUANEROSourceBase[] untypedSources, bool replace)
        {
            QUANEROSource<TSourceType>[] sources = new QUANEROSource<TSourceType>[untypedSources.Length];
            Array.Copy(untypedSources, sources, untypedSources.Length);

            addConfiguration<TSourceType>(name, sources, replace);
        }
        /// <summary>
        /// Per-type delegate table read by Load; it is created in OnEnable, so Load must not run
        /// before that.
        /// </summary>
        Dictionary<Type, AddConfigurationFunction> configurationTypeAdders;
        /// <summary>
        /// Reflected handle to the untyped generic addConfiguration, looked up once on the first
        /// Load.
        /// </summary>
        MethodInfo addConfigurationGenericInfo;


        /// <summary>
        /// Copies each non-null source's entries for the current language into the named
        /// configuration. Each source becomes its own dictionary appended to the configuration's
        /// list, and a key repeated within one source keeps its last value.
        /// </summary>
        public void addConfiguration<TSourceType>(string name, QUANEROSource<TSourceType>[] sources, bool replace = false)
        {
            // A null array only logs an error; null elements are logged here and skipped in both
            // loops.
            if (sources == null)
            {
                Debug.LogError("Empty source list", this);
                return;
            }

            // The union of the sources' languages matters only while the language is still
            // Unknown.
            List<SystemLanguage> sourceLanguages = new List<SystemLanguage>();
            foreach (var source in sources)
            {
                if (source == null)
                {
                    Debug.LogError("Empty source", this);
                    continue;
                }
                foreach (var lang in source.Languages)
                {
                    if (!sourceLanguages.Contains(lang))
                    {
                        sourceLanguages.Add(lang);
                    }
                }
            }
            // For example, with a French system language, sources offering English and French
            // select French, while sources offering only English and German select English. Load
            // passes one source per call, so the first non-null startup source decides the
            // language for all later loads.
            if (currentLanguage == SystemLanguage.Unknown)
            {
                currentLanguage = getActualLanguage(SystemLanguage.English, sourceLanguages);
            }

            Dictionary<string, List<Dictionary<string, object>>> typeLookup;
            if (!readyValues.TryGetValue(typeof(TSourceType), out typeLookup))
            {
                readyValues[typeof(TSourceType)] = typeLookup = new Dictionary<string, List<Dictionary<string, object>>>();
            }

            List<Dictionary<string, object>> targetConfig = null;
            // With replace, the old list is discarded and a new one built; without it, an existing
            // list is appended to in place, so its earlier sources stay beneath the new ones.
            if (replace)
            {
                typeLookup.Remove(name);
                targetConfig = new List<Dictionary<string, object>>();
            }
            else if (!typeLookup.TryGetValue(name, out targetConfig))
            {
                targetConfig = new List<Dictionary<string, object>>();
            }
            foreach (var source in sources)
            {
                if (source == null)
                {
                    continue;
                }
                var targetDict = new Dictionary<string, object>();
                foreach (var pair in source.GetEnumerator(currentLanguage))
                {
                    targetDict[pair.Key] = pair.Value;
                }
                targetConfig.Add(targetDict);
            }

            // Writing the list back also registers a newly created one.
            typeLookup[name] = targetConfig;
        }
    
        public void addConfiguration<TSourceType>(QUANEROSource<TSourceType>[] sources, bool replace = false)
        {
            addConfiguration<TSourceType>(STARTUP_DATA_NAME, sources, replace);
        }
        /// <summary>
        /// Drops one named configuration for one value type; a missing type or name does nothing.
        /// </summary>
        void removeConfiguration<TSourceType>(string name)
        {
            Dictionary<string, List<Dictionary<string, object>>> typeLookup;
            if (readyValues.TryGetValue(typeof(TSourceType), out typeLookup))
            {
                typeLookup.Remove(name);
            }
        }


        public SystemLanguage CurrentLanguage
        {
            get {
                return currentLanguage;
            }
        }

        /// <summary>
        /// Two-letter code of the active language, or "UNKNOWN" before any source has been loaded.
        /// </summary>
        public string CurrentLanguageString
        {
            get
            {
                return GetLanguage(currentLanguage);
            }
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Returns the device language when the list contains it, otherwise the given fallback.
        /// </summary>
        private SystemLanguage getActualLanguage(SystemLanguage defaultLang, List<SystemLanguage> referenceLangs)
        {
            if (referenceLangs.Contains(Application.systemLanguage))
            {
                return Application.systemLanguage;
            }
            else
            {
                return defaultLang;
            }
        }
        /// <summary>
        /// Searches one configuration from its last source to its first, so a key in a later source
        /// shadows the same key earlier; the cast throws InvalidCastException if the stored object
        /// is not a TSourceType.
        /// </summary>
        private static bool TryGet<TSourceType>(List<Dictionary<string, object>> quaneroList, string key, out TSourceType result)
        {
            for (var i = quaneroList.Count - 1; i >= 0; i--)
            {
                var d = quaneroList[i];
                if (d.TryGetValue(key, out object tmp))
                {
                    result = (TSourceType)tmp;
                    return true;
                }
            }
            result = default(TSourceType);
            return false;
        }
        #endregion

        #region public interfaces
        /// <summary>
        /// Core lookup: it searches only while playing, only in the table for TSourceType, and only
        /// in the named configuration, last source first. Any miss, including in edit mode, returns
        /// defaultValue with false.
        /// </summary>
        bool tryGet<TSourceType>(string configurationName, string key, out TSourceType result, TSourceType defaultValue)
        {
            if (Application.isPlaying && readyValues.TryGetValue(typeof(TSourceType), out var typeSourceList) && typeSourceList.TryGetValue(configurationName, out var targetConfig))
            {
                for (var i = targetConfig.Count - 1; i >= 0; i--)
                {
                    var d = targetConfig[i];
                    if (d.TryGetValue(key, out object tmp))
                    {
                        result = (TSourceType)tmp;
                        return true;
                    }
                }
            }

            result = defaultValue;
            return false;
        }
        public bool tryGet<TSourceType>(string configurationName, string key, out TSourceType result)
        {
            return tryGet(configurationName, key, out result, default(TSourceType));
        }

        /// <summary>
        /// On a miss, the key itself is the fallback, so a missing text shows its key; for example,
        /// a miss on "menu.start" yields "menu.start" and false.
        /// </summary>
        public bool tryGet(string configurationName, string key, out string result)
        {
            return tryGet(configurationName, key, out result, key);
        }        


        /// <summary>
        /// Both overloads bind to the non-generic string tryGet, so they return the string value
        /// or, on a miss, the key.
        /// </summary>
        public string getWithSource<TSourceType>(string source, string key)
        {
            tryGet(source, key, out string result);
            return result;
        }
        public string getWithSource(string source, string key)
        {
            tryGet(source, key, out string result);
            return result;
        }


        /// <summary>
        /// Tries configurations from the last added to the first, so the server's text, loaded
        /// after the start's DLC text, wins over it.
        /// </summary>
        TSourceType get<TSourceType>(string key, TSourceType defaultValue)
        {
            // Searches each configuration of TSourceType through the public tryGet, so within one
            // configuration the last source wins as well; the first hit ends the search.
            if (Application.isPlaying && readyValues.TryGetValue(typeof(TSourceType), out var typeSourceList))
            {
                foreach (var config in typeSourceList.Keys.Reverse())
                {   
                    if (tryGet(config, key, out TSourceType result))
                    {
                        return result;
                    }
                }
            }

            return defaultValue;
        }
        public TSourceType get<TSourceType>(string key)
        {
            return get<TSourceType>(key, default(TSourceType));
        }
        /// <summary>
        /// Returns the key on a miss, like the string tryGet.
        /// </summary>
        public string get(string key)
        {
            return get<string>(key, key);
        }


        public bool hasWithSource<TSourceType>(string source, string key)
        {
            return tryGet(source, key, out string result);
        }
        /// <summary>
        /// True if any configuration holds the key for TSourceType; the playing check sits inside
        /// tryGet, so this returns false outside play mode.
        /// </summary>
        public bool has<TSourceType>(string key)
        {
            if (readyValues.TryGetValue(typeof(TSourceType), out var typeSourceList))
            {
                foreach (var source in typeSourceList.Keys)
                {
                    if (this.tryGet(source, key, out TSourceType result))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool has(string key)
        {
            return has<string>(key);
        }
        #endregion

        #region Runtime interfaces
        /// <summary>
        /// Adds each source to the named configuration through a generic addConfiguration closed
        /// over that source's SourceType, one source per call in list order. With replace set, each
        /// call clears that type's configuration first, so only the last source of each type
        /// remains.
        /// </summary>
        public void Load(string configurationName, IList<QUANEROSourceBase> sources, bool replace = false)
        {
            if (addConfigurationGenericInfo == null)
            {
                // Finds the non-public generic overload that takes (string, QUANEROSourceBase[],
                // bool). The public overloads take typed arrays and do not match.
                addConfigurationGenericInfo = GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(p => p.Name.Equals("addConfiguration") && p.GetParameters().Select(q => q.ParameterType).SequenceEqual(new Type[] { typeof(string), typeof(QUANEROSourceBase[]), typeof(bool) }) && p.ReturnType == typeof(void)).FirstOrDefault();
            }

            foreach (var source in sources)
            {
                if (source == null)
                {
                    Debug.LogError("Missing Source", this);
                    continue;
                }
                AddConfigurationFunction typedFunc;
                // Uses a prepared delegate if one exists; otherwise it closes the generic method
                // over the source's type and binds it to this instance.
                if (!configurationTypeAdders.TryGetValue(source.SourceType, out typedFunc))
                {
                    MethodInfo generictMethod = addConfigurationGenericInfo.MakeGenericMethod(new Type[] { source.SourceType });
                    typedFunc = Delegate.CreateDelegate(typeof(AddConfigurationFunction), this, generictMethod) as AddConfigurationFunction;
                }
                typedFunc(configurationName, new QUANEROSourceBase[] { source }, replace);
            }

        }

        /// <summary>
        /// Clears the language so the startup load picks it anew, makes sure the delegate table
        /// exists before Load reads it, then loads the startup sources under "start".
        /// </summary>
        void OnEnable()
        {
            currentLanguage = SystemLanguage.Unknown;
            if (configurationTypeAdders == null)
            {
                configurationTypeAdders = new Dictionary<Type, AddConfigurationFunction>();
            }
            if (startupSources != null)
            {
                Load(STARTUP_DATA_NAME, startupSources);
            }

            // In player builds the asset references are dropped after loading, so startupSources,
            // and SupportedLanguages which reads it, are usable afterwards only in the editor.
            if (!Application.isEditor)
            {
                startupSources = null;
            }
        }
        #endregion
    }
    #region Localization Manager Helper
    /// <summary>
    /// Serializable holder for a manager reference; every member forwards to Manager, so an unset
    /// manager throws NullReferenceException when used.
    /// </summary>
    [Serializable]
    public struct QUANEROLocalizationManagerHelper
    {
        [HideLabel]
        public QUANEROLocalizationManager manager;
        public QUANEROLocalizationManager Manager {
            get {
                return manager;
            }
        }

        public bool tryGet<TSourceType>(string configurationName, string key, out TSourceType result)
        {
            return Manager.tryGet(configurationName, key, out result);
        }

        public bool tryGet(string configurationName, string key, out string result)
        {
            return Manager.tryGet(configurationName, key, out result);
        }

        public string getWithSource<TSourceType>(string source, string key)
        {
            return Manager.getWithSource<TSourceType>(source, key);
        }


        public TSourceType get<TSourceType>(string key)
        {
            return Manager.get<TSourceType>(key);
        }
        public string get(string key)
        {
            return Manager.get(key);
        }


        public bool hasWithSource<TSourceType>(string source, string key)
        {
            return Manager.hasWithSource<TSourceType>(source, key);

        }
        public bool has<TSourceType>(string key)
        {
            return Manager.has<TSourceType>(key);
        }
    }
    #endregion
}
