/*
 * A data-bindable asset holding the tutorial system's prefabs for the menu, actions and
 * notifications, plus the intro tutorial set and the list of tutorials. The protected constructor
 * keeps outside code from creating it with new.
 */
using UnityEngine;
using System.Collections.Generic;
using Sirenix.OdinInspector;

namespace Game {
    [DataBindable]
    public class TutorialManagerStatic : ScriptableObject {
        [ShowInInspector]
        public GameObject    TutorialMenuPrefab;

        [ShowInInspector]
        public GameObject    ActionPrefab;

        [ShowInInspector]
        public GameObject    NotificationPrefab;

        [ShowInInspector]
        public GameObject    HUDNotificationPrefab;

        [ShowInInspector]
        public TutorialSet              introTutorial;

        [ShowInInspector]
        public List<TutorialStatic>     Tutorials;

        protected TutorialManagerStatic() { }
    }
}
