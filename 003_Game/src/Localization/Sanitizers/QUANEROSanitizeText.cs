/*
 * Sanitizer for strings, naming text as the target member and Graphic as the component type, with
 * String as the generic type argument.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Sanitizers
{
    [AddComponentMenu("UI/Sanitize Text")]
    [ExecuteInEditMode]
    public class QUANEROSanitizeText : QUANEROSanitizeBase<String>
    {
        private static string[] FieldNames = { "text" };
        private static Type[] ComponentTypes = { typeof(Graphic) };

        public QUANEROSanitizeText()
        {}

        public override string[] fieldNames { get { return FieldNames; } }

        public override Type[] componentTypes { get { return ComponentTypes; } }
    }
}
