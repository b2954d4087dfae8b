/*
 * Keeps a list of recipe references by database ID, builds it from a JSON array of ints and writes
 * it back the same way. containsRecipe scans the list in order and compares IDs, and getRecipes
 * returns the live list, so callers can change it.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using OdinExtensions;
using UnityEngine;
using javax.json;

namespace Game.Shared {
	public abstract class RecipeBookStaticBase {

		[SerializeField, ShowInInspector, Expandable]
		protected List<RecipeStaticDbRef> recipes = new List<RecipeStaticDbRef>();

		public RecipeBookStaticBase() { }

		public RecipeBookStaticBase(JsonArray array) {
			for (int i = 0; i < array.size(); i++) {
				int index = array.getInt(i);
				recipes.Add(new RecipeStaticDbRef(index));
			}
		}

		public JsonArray toJson() {
			JsonArrayBuilder a = GameServerStateBase.getJsonFactory().createArrayBuilder();
			foreach (var r in recipes){
				// Null entries, which the inspector can leave, are skipped, so the written array
				// may be shorter than recipeCount.
				if( r != null )
					a.add(r.Id);
			}
			return a.build();
		}

		public int recipeCount() {
			return this.recipes.Count;
		}

		/// <summary>
		/// A null recipe gives false; otherwise this is a linear scan comparing each reference's Id
		/// with the recipe's database ID.
		/// </summary>
		public bool containsRecipe(RecipeStatic recipe) {
			if (recipe == null)
				return false;
			for (int i = 0; i < this.recipes.Count; i++) {
				if (this.recipes[i].Id == recipe.getDatabaseID()) {
					return true;
				}
			}
			return false;
		}

		public List<RecipeStaticDbRef> getRecipes()
		{
			return recipes;
		}
	}
}
