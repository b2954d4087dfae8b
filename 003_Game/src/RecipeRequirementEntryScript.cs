/*
 * Shows one ingredient icon with an owned/required count, coloring the owned number green or red
 * with NGUI color tags.
 */
using Game;
using UnityEngine;

public class RecipeRequirementEntryScript : MonoBehaviour
{
	private Color greenTint;

	private Color redTint;

	public UI2DSprite itemSprite;

	public UILabel requirementText;

	private string greenHex;

	private string redHex;

	private void Start()
	{
	}

	private void Awake()
	{
		greenHex = "[00FF00]";
		redHex = "[FF0000]";
	}

	public void Init(InventoryEntity entity)
	{
		itemSprite.load(entity.getStaticData().IconRef);
		int playerQuantity = (int)Game.GameServerState.Instance.getPlayerInventory().count(entity.getDatabaseID());

		// For 3 owned of 5 required the text is "[FF0000]3[-][FFFFFF]/5": a red 3 followed by a
		// white "/5".
		requirementText.text = (playerQuantity >= entity.getCount() ? greenHex : redHex) + playerQuantity + "[-][FFFFFF]/" + entity.getCount();
	}
}
