/*
 * Holds the recipe book passed to Init and exposes it read-only through RecipeBook.
 */
using Game;
using UnityEngine;

public class RecipeTabScript : MonoBehaviour
{
	public UISprite tabSprite;

	private RecipeBookStatic recipeBook;

	public RecipeBookStatic RecipeBook
	{
		get
		{
			return recipeBook;
		}
	}

	public void Init(RecipeBookStatic book)
	{
		recipeBook = book;
	}
}
