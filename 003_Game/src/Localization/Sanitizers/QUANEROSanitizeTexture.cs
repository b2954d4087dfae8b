/*
 * Sanitizer for textures, naming texture as the target member and only Graphic as the component
 * type, unlike the texture localizer, which also writes to Renderer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Sanitizers
{
    [AddComponentMenu("UI/Sanitize Texture")]
    [ExecuteInEditMode]
    public class QUANEROSanitizeTexture : QUANEROSanitizeBase<Texture>
    {
        private static string[] FieldNames = { "texture" };
        private static Type[] ComponentTypes = { typeof(Graphic) };

        public QUANEROSanitizeTexture()
        {}

        public override string[] fieldNames { get { return FieldNames; } }

        public override Type[] componentTypes { get { return ComponentTypes; } }
    }
}
