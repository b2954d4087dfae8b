/*
 * Holds the sprite and count label for one achievement reward slot.
 */
using UnityEngine;

namespace Game
{
    public class AchievementReward : MonoBehaviour
    {
        public UI2DSprite sprite;
        public UILabel text;
    }
}
