/*
 * Serialized per-language text table. Every member first finds the block for the requested
 * language by a linear scan of data and works only on that block, returning nothing, false or null
 * when the language is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Localization.Sources
{
    /// <summary>
    /// A text source holding one set of texts per language. When an id appears twice in a
    /// language, lookups return the first and enumeration yields both, so the later one wins once
    /// loaded into a layer.
    /// </summary>
    public class QUANEROSourceString : QUANEROSource<string>
    {
        public QUANEROSourceStringLanguage[] data;

        public override IEnumerable<SystemLanguage> Languages
        {
            get
            {
                // Built fresh on each read. Null blocks are skipped and a language listed twice
                // appears once, in order of first appearance; the list is empty when data is null.
                List<SystemLanguage> languages = new List<SystemLanguage>();
                if (data != null)
                {
                    foreach (QUANEROSourceStringLanguage languageData in data)
                    {
                        if (languageData != null && !languages.Contains(languageData.language))
                        {
                            languages.Add(languageData.language);
                        }
                    }
                }
                return languages;
            }
        }

        /// <summary>
        /// Returns the first block with a matching language, so a second block for the same
        /// language is never read by lookups or enumeration.
        /// </summary>
        private QUANEROSourceStringLanguage find(SystemLanguage language)
        {
            if (data != null)
            {
                foreach (QUANEROSourceStringLanguage languageData in data)
                {
                    if (languageData != null && languageData.language == language)
                    {
                        return languageData;
                    }
                }
            }
            return null;
        }

        public override IEnumerable<KeyValuePair<string, string>> GetEnumerator(SystemLanguage language)
        {
            // This is an iterator method, so this find runs only when enumeration starts, not when
            // GetEnumerator is called.
            QUANEROSourceStringLanguage languageData = find(language);
            if (languageData == null)
            {
                yield break;
            }
            foreach (QUANEROSourceStringLanguage.Entry entry in languageData.entries)
            {
                yield return new KeyValuePair<string, string>(entry.ID, entry.Content);
            }
        }

        public override bool tryGet(SystemLanguage language, string id, out string result)
        {
            QUANEROSourceStringLanguage languageData = find(language);
            if (languageData != null)
            {
                // Linear scan with ordinal string equality; the first entry with the id wins and
                // the loop stops there.
                foreach (QUANEROSourceStringLanguage.Entry entry in languageData.entries)
                {
                    if (entry.ID == id)
                    {
                        result = entry.Content;
                        return true;
                    }
                }
            }
            result = null;
            return false;
        }

        /// <summary>
        /// Null when the language or the id is missing.
        /// </summary>
        public override string get(SystemLanguage language, string id)
        {
            string result;
            // The returned bool is not needed here, because tryGet sets result to null on every
            // miss.
            tryGet(language, id, out result);
            return result;
        }
    }
}
