/*
 * Portrait static data whose JSON parsing stays in the base. It adds an image texture reference
 * and a required-entity reference for the inspector, and new instances start hidden from both
 * inventory and store.
 */
using javax.json;
using UnityEngine;
using Game.Shared;
using Game.Shared.Command;
using Sirenix.OdinInspector;

namespace Game {
    [DataBindable]
    public class PortraitStatic : PortraitStaticBase {
        [ShowInInspector]
        public TextureRef Image;

        [ShowInInspector]
        [SerializeField]
        public EntityStaticDbRef RequiredEntity = new EntityStaticDbRef(0);

        public PortraitStatic()
        {
            inventoryVisible = false;
            storeVisible = false;
        }

        public override void fromJson(int dataFormat, JsonObject obj) {
        	base.fromJson(dataFormat, obj);
        }
    }
}
