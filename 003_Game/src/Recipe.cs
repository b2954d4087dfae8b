/*
 * Holds sprite widgets for a recipe entry and exposes the recipe's database ID and the structure's
 * instance ID from its stored objects.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;

public class Recipe : MonoBehaviour
{
	public UI2DSprite itemSprite;
	public UISprite backing;
	
	private RecipeStatic staticRecipe;
	private Entity structureInstance;
	private List<EntityStatic> rewards;
	private List<EntityStatic> requirements;

	public int RecipeId { get { return staticRecipe.getDatabaseID(); } }	
	public int StructureId { get { return structureInstance.getInstanceId(); } }	
}
