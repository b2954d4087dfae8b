using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// One context bar button, authored as an asset and identified by its asset name: its icon,
    /// label key, click sound, the attachment prefabs added to it, and the name of the method on
    /// the bar's handler that a press calls (empty for none).
    /// </summary>
    public class ContextButtonStatic : ScriptableObject
    {
        [SerializeField]
        private AlphaSprite icon;

        [SerializeField]
        private string label = string.Empty;

        [SerializeField]
        private string luaFunction = string.Empty;

        [SerializeField]
        private AudioClip soundOnClick;

        [SerializeField]
        private List<GameObject> attachments = new List<GameObject>();

        /// <summary>
        /// Can be replaced at run time, for example with the prize icon of a star chart.
        /// </summary>
        public AlphaSprite Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        /// <summary>
        /// Localization key of the button's label.
        /// </summary>
        public string Label
        {
            get { return label; }
        }

        public string LuaFunction
        {
            get { return luaFunction; }
        }

        public AudioClip SoundOnClick
        {
            get { return soundOnClick; }
        }

        public List<GameObject> Attachments
        {
            get { return attachments; }
        }
    }
}
