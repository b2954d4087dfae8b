using System;
using System.Collections.Generic;
using UnityEngine;

namespace Localization.Sources
{
    /// <summary>
    /// The texts of one language: a list of id and content pairs.
    /// </summary>
    public class QUANEROSourceStringLanguage : ScriptableObject
    {
        [Serializable]
        public class Entry
        {
            public string ID;
            public string Content;
        }

        public SystemLanguage language;

        public List<Entry> entries = new List<Entry>();

        public void Add(Entry entry)
        {
            entries.Add(entry);
        }
    }
}
