/*
 * Sanitizer for fonts, naming font as the target member and Graphic as the component type; the
 * arrays are static, so every instance returns the same ones.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Sanitizers
{
    [AddComponentMenu("UI/Sanitize Font")]
    [ExecuteInEditMode]
    public class QUANEROSanitizeFont : QUANEROSanitizeBase<Font>
    {
        private static string[] FieldNames = { "font" };
        private static Type[] ComponentTypes = { typeof(Graphic) };

        public QUANEROSanitizeFont()
        {}
        
        public override string[] fieldNames { get { return FieldNames; } }

        public override Type[] componentTypes { get { return ComponentTypes; } }
    }
}
