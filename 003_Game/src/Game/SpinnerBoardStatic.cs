/*
 * Extends the shared spinner board static data with an inspector-visible prefab reference.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Game {
    public class SpinnerBoardStatic : Shared.SpinnerBoardStaticBase {
        [ShowInInspector]
        public PrefabRef    InstancePrefab;
    }
}
