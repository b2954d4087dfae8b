/*
 * Adds an instance prefab and sounds for completion and removal to the shared structure static
 * data. The fromJson override only calls the base, so these three fields are not read from JSON
 * here.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Game {
    [DataBindable]
    public class StructureStatic : Shared.StructureStaticBase {
        [ShowInInspector]
        public PrefabRef    InstancePrefab;
        [ShowInInspector]
        public AudioClip    SoundOnComplete;
        [ShowInInspector]
        public AudioClip    SoundOnRemove;

        public override void fromJson(int dataFormat, javax.json.JsonObject obj) {
            base.fromJson(dataFormat, obj);
        }
    }
}
