/*
 * Abstract parent of the localizer components, adding nothing to QUANEROBehaviourBase.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Localization.Localizers
{
    [ExecuteInEditMode]
    public abstract class QUANEROLocalizeBase : QUANEROBehaviourBase
    {
        protected QUANEROLocalizeBase() {}
    }
}
