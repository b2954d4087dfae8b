using Game;
using System.Linq;
using UnityEngine;

public class RecipeRequirementFrameScript : MonoBehaviour
{
	public GameObject requirementEntryPrefab;

	public UIGrid grid;

	public UILabel itemName;

	public UILabel ingredientsLabel;

	public UI2DSprite itemSprite;

	public UI2DSprite backing;

	public UI2DSprite frame;

	private TweenAlpha alphaTween;

	private TweenPosition positionTween;

	private const int NO_INGREDIENTS_HEIGHT = 92;

	private const int INGREDIENTS_BASE_HEIGHT = 136;

	private void Awake()
	{
		alphaTween = GetComponent<TweenAlpha>();
		positionTween = GetComponent<TweenPosition>();

		UIWidget widget = GetComponent<UIWidget>();
		widget.onChange += UpdateAnchors;
	}

	private void OnDestroy()
	{
		UIWidget widget = GetComponent<UIWidget>();
		widget.onChange -= UpdateAnchors;
	}

	/// <summary>
	/// Anchors of the backing and frame are refreshed whenever the widget changes so they follow
	/// the height set in Show.
	/// </summary>
	private void UpdateAnchors()
    {
		// Inform its anchors that the UIWidget's dimensions have changed.
		// This fixes a bug with the background not scaling appropriately yet.
		backing.ResetAndUpdateAnchors();
		frame.ResetAndUpdateAnchors();
	}

	/// <summary>
	/// Shows the first reward's icon and name plus every non-coin, non-diamond requirement, sizing
	/// the frame to fit.
	/// </summary>
	public void Show(int recipeId)
	{
		// Clear current list
		while (grid.transform.childCount > 0)
		{
			NGUITools.Destroy(grid.transform.GetChild(0).gameObject);
		}

		// Sprite & name are the recipe's reward (crafted item)
		RecipeStatic recipe = Game.GameServerState.Instance.getStaticData().recipe(recipeId);

		if (recipe == null)
		{
			// No recipe found matching that id... should never happen when used with a valid ID.
			return;
		}

		InventoryEntity reward = recipe.getRewards()[0];
		itemSprite.load(reward.getStaticData().IconRef);

		itemName.text = SOLVEDEXLocalization.Instance.getString(reward.getStaticData().getName());

		// Create new boxes for each of the recipe's requirements
		var requirements = recipe.getRequirements()
			.Where(x => !Game.Shared.GameServerStateBase.isCoins(x) && !Game.Shared.GameServerStateBase.isDiamonds(x))
			.ToList();

		int count = requirements.Count;

		// Set the size and reposition all objects
		UIWidget widget = GetComponent<UIWidget>();
		// Example: 5 ingredients with 4 per line give 136 plus two rows of cell height; no
		// ingredients gives 92 and hides the label.
		widget.height = count == 0 ? NO_INGREDIENTS_HEIGHT : INGREDIENTS_BASE_HEIGHT;
		widget.height += (int)(grid.cellHeight * Mathf.Ceil((float)count / (float)grid.maxPerLine));

		ingredientsLabel.gameObject.SetActive(count != 0);

		// Entries are added after the height is set; the grid lays them out on Reposition.
		foreach (InventoryEntity requirement in requirements)
		{
			// Create the recipe requirement entry and initialize it
			GameObject requirementItem = NGUITools.AddChild(grid.gameObject, requirementEntryPrefab);
			RecipeRequirementEntryScript requirementEntry = requirementItem.GetComponent<RecipeRequirementEntryScript>();
			requirementEntry.Init(requirement);
		}

		grid.Reposition();

		alphaTween.PlayForward();
		positionTween.PlayForward();
	}

	public void Hide()
	{
		// Fade and move back to original position.
		alphaTween.PlayReverse();
		positionTween.PlayReverse();
	}
}
