/*
 * Looks up a string by the key in text and assigns it to the text member of each Graphic and
 * UIWidget on the same object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace Localization.Localizers
{
    [AddComponentMenu("UI/Localize Text")]
    [ExecuteInEditMode]
    public class QUANEROLocalizeText : QUANEROLocalizeBase
    {
        [QUANEROKey(typeof(String))]
        [OnValueChanged("OnKeyChanged", false)]
        public string text;

        public QUANEROLocalizeText()
        {}

        public override void Localize()
        {
            // Unlike the asset localizers, an empty key gives string.Empty rather than null, and
            // the untyped Localize_Get overload does the lookup.
            var result = string.IsNullOrEmpty(this.text) ? string.Empty : this.text.Localize_Get();
            QUANEROBehaviourBase.setMembers<Graphic>(this, result, typeof(String), "text");
            // Components whose type has no public string member named text get an empty member
            // list, so nothing is written to them.
            QUANEROBehaviourBase.setMembers<UIWidget>(this, result, typeof(String), "text");
        }

        public override void Sanitize(bool clean)
        {
            // Clean mode writes string.Empty, not null, into the text members of both component
            // kinds.
            if (clean) {
                QUANEROBehaviourBase.setMembers<Graphic>(this, string.Empty, typeof(String), "text");
                QUANEROBehaviourBase.setMembers<UIWidget>(this, string.Empty, typeof(String), "text");
            } else {
                this.Localize();
            }
        }
    }
}
