/*
 * Game-side RecipeBookStaticBase subclass whose constructors, empty and JSON-array, defer entirely
 * to the base.
 */
using System;
using Game.Shared;
using javax.json;

namespace Game
{
    [Serializable]
    public class RecipeBookStatic : RecipeBookStaticBase
    {
        public RecipeBookStatic()
            : base()
        {
        }

        public RecipeBookStatic(JsonArray array)
            : base(array)
        {
        }
    }
}
