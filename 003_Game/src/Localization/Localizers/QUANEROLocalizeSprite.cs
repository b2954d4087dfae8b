/*
 * Looks up a Sprite by the key in sprite and writes it into every public member named sprite, of
 * type Sprite or a subclass, on each Graphic and each Renderer of the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace Localization.Localizers
{
    [AddComponentMenu("UI/Localize Sprite")]
    [ExecuteInEditMode]
    public class QUANEROLocalizeSprite : QUANEROLocalizeBase
    {
        [QUANEROKey(typeof(Sprite))]
		[OnValueChanged("OnKeyChanged", false)]
        public string sprite;

        public QUANEROLocalizeSprite()
        {}

        public override void Localize()
        {
            // A null or empty key skips the lookup and yields null, which clears the targets.
            var result = string.IsNullOrEmpty(this.sprite) ? null : this.sprite.Localize_Get<Sprite>();
            QUANEROBehaviourBase.setMembers<Graphic>(this, result, typeof(Sprite), "sprite");
            // SpriteRenderer is a Renderer, so it receives the value here, while UI types such as
            // Image are reached by the Graphic call above.
            QUANEROBehaviourBase.setMembers<Renderer>(this, result, typeof(Sprite), "sprite");
        }

        public override void Sanitize(bool clean)
        {
            // Clean mode sets both component kinds to null; otherwise Localize runs again.
            if (clean) {
                QUANEROBehaviourBase.setMembers<Graphic>(this, null, typeof(Sprite), "sprite");
                QUANEROBehaviourBase.setMembers<Renderer>(this, null, typeof(Sprite), "sprite");
            } else {
                this.Localize();
            }
        }
    }
}
