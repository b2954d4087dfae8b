/*
 * Gives lazy access to a shared settings asset, loaded from Resources under the class name on
 * first use. It also offers static rectangles for the device safe area and for the full screen in
 * pixels.
 */
using UnityEngine;


namespace Game.UI
{
    [Sirenix.OdinInspector.HideMonoScript()]
    public class UISettings : ScriptableObject
    {
        private static UISettings instance = null;
        public static UISettings Instance
        {
            get
            {
                // ReferenceEquals skips Unity's overloaded null check. A failed load leaves
                // instance null, so the next access tries again.
                if (object.ReferenceEquals(instance, null))
                {
                    instance = Resources.Load<UISettings>(typeof(UISettings).Name);
                }

                return instance;
            }
        }

        public static Rect SafeArea
        {
            get
            {
                return Screen.safeArea;
            }
        }

        public static Rect ScreenRect
        {
            get
            {
                return new Rect(0, 0, Screen.width, Screen.height);
            }
        }
     
    }
}
