/*
 * Generic abstract base for sanitizer components; subclasses supply only field names and component
 * types, while Localize and Sanitize here do nothing.
 */
using Localization;
using System;
using UnityEngine;

namespace Localization.Sanitizers
{
    [ExecuteInEditMode]
    public abstract class QUANEROSanitizeBase<TSourceType> : QUANEROBehaviourBase
    {
        public abstract string[] fieldNames { get; }
        public abstract Type[] componentTypes { get; }

        protected QUANEROSanitizeBase() {}

		/// <summary>
		/// With Localize empty, the inherited Start just removes the component.
		/// </summary>
		public override void Localize() {
		}

        public override void Sanitize(bool clean)
        {
        }
    }
}
