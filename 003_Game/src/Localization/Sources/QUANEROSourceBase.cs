using System;
using System.Collections.Generic;
using UnityEngine;

namespace Localization.Sources
{
    /// <summary>
    /// Untyped localization source, so sources of different value types can sit in one list; Load
    /// reads SourceType to bind each source to the typed configuration.
    /// </summary>
    public abstract class QUANEROSourceBase : ScriptableObject
    {
        public abstract Type SourceType { get; }

        /// <summary>
        /// The languages this source has values for.
        /// </summary>
        public abstract IEnumerable<SystemLanguage> Languages { get; }
    }
}
