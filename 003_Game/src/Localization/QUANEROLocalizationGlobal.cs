/*
 * Singleton component holding the localization manager; the static Manager property is how the
 * string extensions reach it through Instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityCommon.Singleton;
using Sirenix.OdinInspector;

namespace Localization
{
    public class QUANEROLocalizationGlobal : SingletonBehaviour<QUANEROLocalizationGlobal>
    {
        public QUANEROLocalizationManager manager;
		
		public static QUANEROLocalizationManager Manager {
			get { return Instance.manager; }
		}
    }
}
