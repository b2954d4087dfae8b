/*
 * Game-side recipe static data. The constructor and the fromJson override only call the base, so
 * all parsing lives in RecipeStaticBase.
 */
using UnityEngine;

using javax.json;

using Game.Shared;
using Sirenix.OdinInspector;

namespace Game
{
    //StaticData for a recipe
    [DataBindable]
    public class RecipeStatic : RecipeStaticBase
    {
        public RecipeStatic()
            : base()
        {

        }
        
        public override void fromJson(int dataFormat, JsonObject obj)
        {
            base.fromJson(dataFormat, obj);            
        }
    }

}
