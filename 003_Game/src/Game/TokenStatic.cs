/*
 * Concrete token static asset; its fromJson override only defers to TokenStaticBase.
 */
using UnityEngine;
using Game.Shared;

namespace Game {
    public class TokenStatic : TokenStaticBase {

        public override void fromJson(int dataFormat, javax.json.JsonObject json) {
            base.fromJson(dataFormat, json);
        }
    }
}
