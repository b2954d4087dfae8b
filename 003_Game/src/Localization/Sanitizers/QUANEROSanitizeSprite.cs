/*
 * Sanitizer for sprites, naming sprite as the target member on Graphic and SpriteRenderer
 * components; both properties return shared static arrays.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Localization.Sanitizers
{
    [AddComponentMenu("UI/Sanitize Sprite")]
    [ExecuteInEditMode]
    public class QUANEROSanitizeSprite : QUANEROSanitizeBase<Sprite>
    {
        private static string[] FieldNames = { "sprite" };
        private static Type[] ComponentTypes = { typeof(Graphic), typeof(SpriteRenderer) };

        public QUANEROSanitizeSprite()
        {}

        public override string[] fieldNames { get { return FieldNames; } }

        public override Type[] componentTypes { get { return ComponentTypes; } }
    }
}
