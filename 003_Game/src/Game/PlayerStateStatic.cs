/*
 * Extends PlayerStateStaticBase, which parses the JSON in its constructor, and adds a Unity camera
 * reference shown in the inspector's Islands foldout.
 */
using Role = Game.Shared.PlayerStateStaticBase.CommandXPEnum;
using Sirenix.OdinInspector;
using Game.Shared;
using UnityEngine;

namespace Game
{
    public class PlayerStateStatic : PlayerStateStaticBase
    {
        [ShowInInspector]
        [FoldoutGroup("Islands", 0)]
        public GameObject DefaultIslandCamera;

        public PlayerStateStatic(int dataFormat, javax.json.JsonObject json)
            : base(dataFormat, json)
        {

        }
    }
}
