/*
 * Looks up a Font by the key in font and writes it, through reflection, into the public font
 * member of each Graphic on the same object.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace Localization.Localizers
{
    [AddComponentMenu("UI/Localize Font")]
    [ExecuteInEditMode]
    public class QUANEROLocalizeFont : QUANEROLocalizeBase
    {
        [QUANEROKey(typeof(Font))]
		[OnValueChanged("OnKeyChanged", false)]
        public string font;

        public QUANEROLocalizeFont()
        {}

        public override void Localize()
        {
            // A null or empty key skips the lookup and yields null, so the targets are cleared.
            var result = string.IsNullOrEmpty(this.font) ? null : this.font.Localize_Get<Font>();
            QUANEROBehaviourBase.setMembers<Graphic>(this, result, typeof(Font), "font");
        }

        public override void Sanitize(bool clean)
        {
            // Clean mode writes null without reading the key; otherwise the font is looked up
            // again.
            if (clean) {
                QUANEROBehaviourBase.setMembers<Graphic>(this, null, typeof(Font), "font");
            } else {
                this.Localize();
            }
        }
    }
}
