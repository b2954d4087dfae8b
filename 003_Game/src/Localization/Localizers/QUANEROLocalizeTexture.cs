/*
 * Looks up a Texture by the key in texture and writes it into public texture members of each
 * Graphic and Renderer on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace Localization.Localizers
{
    [AddComponentMenu("UI/Localize Texture")]
    [ExecuteInEditMode]
    public class QUANEROLocalizeTexture : QUANEROLocalizeBase
    {
        [QUANEROKey(typeof(Texture))]
		[OnValueChanged("OnKeyChanged", false)]
        public string texture;

        public QUANEROLocalizeTexture()
        {}

        public override void Localize()
        {
            // A null or empty key skips the lookup and yields null, clearing the targets.
            var result = string.IsNullOrEmpty(this.texture) ? null : this.texture.Localize_Get<Texture>();
            QUANEROBehaviourBase.setMembers<Graphic>(this, result, typeof(Texture), "texture");
            // A component type without a public Texture-typed member named texture gets an empty
            // list from GetMembers, so the loop writes nothing to it.
            QUANEROBehaviourBase.setMembers<Renderer>(this, result, typeof(Texture), "texture");
        }

        public override void Sanitize(bool clean)
        {
            // Clean mode nulls the members on both kinds; otherwise the texture is looked up
            // again.
            if (clean) {
                QUANEROBehaviourBase.setMembers<Graphic>(this, null, typeof(Texture), "texture");
                QUANEROBehaviourBase.setMembers<Renderer>(this, null, typeof(Texture), "texture");
            } else {
                this.Localize();
            }
        }
    }
}
