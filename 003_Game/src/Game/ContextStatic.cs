using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// One set of context bar buttons, authored as an asset: the buttons shown at once, the ones
    /// shown when the bar is expanded, and whether the context needs a selected entity.
    /// </summary>
    public class ContextStatic : ScriptableObject
    {
        [SerializeField]
        private bool requiresSelection;

        [SerializeField]
        private List<ContextButtonStatic> visibleButtons = new List<ContextButtonStatic>();

        [SerializeField]
        private List<ContextButtonStatic> hiddenButtons = new List<ContextButtonStatic>();

        /// <summary>
        /// The bar does not show this context while no entity is selected.
        /// </summary>
        public bool RequiresSelection
        {
            get { return requiresSelection; }
        }

        public List<ContextButtonStatic> VisibleButtons
        {
            get { return visibleButtons; }
        }

        public List<ContextButtonStatic> HiddenButtons
        {
            get { return hiddenButtons; }
        }

        /// <summary>
        /// True when a visible or hidden button has the given asset name.
        /// </summary>
        public bool ContainsButton(string buttonName)
        {
            foreach (ContextButtonStatic button in visibleButtons)
            {
                if (button != null && button.name == buttonName)
                {
                    return true;
                }
            }
            foreach (ContextButtonStatic button in hiddenButtons)
            {
                if (button != null && button.name == buttonName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
