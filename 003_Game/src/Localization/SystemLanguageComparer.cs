using System.Collections.Generic;
using UnityEngine;

namespace Localization
{
    /// <summary>
    /// Compares languages by their enum value, for dictionaries keyed by SystemLanguage.
    /// </summary>
    public class SystemLanguageComparer : IEqualityComparer<SystemLanguage>
    {
        public static readonly SystemLanguageComparer Instance = new SystemLanguageComparer();

        public bool Equals(SystemLanguage x, SystemLanguage y)
        {
            return x == y;
        }

        public int GetHashCode(SystemLanguage language)
        {
            return (int)language;
        }
    }
}
