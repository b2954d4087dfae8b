/*
 * Builds the scrollable list of craftable recipes for a structure and turns dropping a recipe onto
 * that structure into a craft-queue command. Init must run first: it stores the target structure,
 * groups its recipe book by reward type into recipeLists, and fills the grid for one category.
 * SetCategory later rebuilds the grid for another category. Each entry's grab and drop are
 * forwarded through this script's own events, and a drop is validated before its command runs. A
 * material shortfall opens a purchase popup, and confirming that popup runs the saved buy-missing
 * command.
 */
using Game;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class RecipeListScript : MonoBehaviour
{
	public delegate void RecipeGrabbedDelegate(BladeEntryRecipe entry);

	public delegate void RecipeDroppedDelegate(BladeEntryRecipe entry);

	private const float RECIPE_HEIGHT_BUFFER = 10f;

	public UIGrid grid;

	public UIPanel panel;

	public GameObject recipePrefab;

	public Transform reparentTarget;

	/// <summary>
	/// Recipes keyed by the entity type of each recipe's first reward; filled once by
	/// InitializeRecipeLists and read by the grid, SetCategory and the public RecipeLists property.
	/// </summary>
	private Dictionary<Game.Shared.EntityType, List<RecipeStatic>> recipeLists;

	/// <summary>
	/// Category the grid currently shows; SetCategory compares against it to skip needless
	/// rebuilds.
	/// </summary>
	private Game.Shared.EntityType activeCategory;

	/// <summary>
	/// The recipe and buy-missing command below are saved by ShowMissingMaterialsPrompt so the
	/// popup's confirmation handler can act on them later.
	/// </summary>
	private RecipeStatic confirmRecipe;

	private Game.Shared.Command.GameDiamondsBuyMissing buyMissingCommand;

	public UIStructureConstructor target;

	/// <summary>
	/// Cleared when a craft is queued or the buy popup opens, and set again at the end of the drop
	/// handler.
	/// </summary>
	private bool allowDropOnTarget = true;

	public Dictionary<Game.Shared.EntityType, List<RecipeStatic>> RecipeLists
	{
		get
		{
			return recipeLists;
		}
	}

	public event RecipeGrabbedDelegate RecipeGrabbed;

	public event RecipeDroppedDelegate RecipeDropped;

	private void Awake()
	{
		// The dictionary uses the game's own comparer for EntityType keys instead of the default
		// one.
		recipeLists = new Dictionary<Game.Shared.EntityType, List<RecipeStatic>>(Game.Shared.EntityTypeComparer.Instance);
	}

	public void Init(UIStructureConstructor target, Game.Shared.EntityType activeCategory = Game.Shared.EntityType.GENERIC)
	{
		// Target must be stored before InitializeRecipeLists, which reads its recipe book through
		// target.EntityStatic.
		this.target = target;
		// Grid children are ordered by LevelSort whenever the grid repositions.
		grid.onCustomSort = LevelSort;
		InitializeRecipeLists();
		InitializeGrid(activeCategory);
	}

	private void InitializeRecipeLists()
	{
		EntityStatic structureUpgrade = Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getStructureUpgrade();

		foreach (Game.Shared.RecipeStaticDbRef recipeRef in (target.EntityStatic as StructureStatic).getRecipeBook().getRecipes())
		{
			RecipeStatic recipe = recipeRef.Object;

			// Create a new list for this item's category
			List<RecipeStatic> category;

			// The key is created before the structure-upgrade check below, so a category holding
			// only that upgrade still exists as a key with an empty list, and SetCategory will
			// accept it.
			if (!recipeLists.TryGetValue(recipe.getRewards()[0].getStaticData().getType(), out category))
			{
				category = new List<RecipeStatic>();
				recipeLists.Add(recipe.getRewards()[0].getStaticData().getType(), category);
			}

			// Add the item to that category list
			if (category != null && recipe.getRewards()[0].getStaticData() != structureUpgrade)
			{
				category.Add(recipe);
			}
		}
    }

	/// <summary>
	/// Returns only the player entities whose static type is MONSTER.
	/// </summary>
	List<WorldEntity> GetPlayerMonsters()
	{
		List<WorldEntity> monsters = new List<WorldEntity>();
        GameServerState.Instance.getPlayerOwnedMonsters(GameServerState.Instance.getUIPlayer(), 0);

        foreach (var entity in GameServerState.Instance.getPlayerEntities())
		{
			if (entity.getStaticData().getType() == Game.Shared.EntityType.MONSTER)
			{
				monsters.Add(entity);
			}
		}
		return monsters;
	}

	/// <summary>
	/// Destroys every existing entry, then builds one entry per recipe in the chosen category; the
	/// scroll view is reset both before and after the rebuild.
	/// </summary>
	private void InitializeGrid(Game.Shared.EntityType activeCategory)
	{
		// Reset scroll position back to top
		grid.GetComponentInParent<UIScrollView>().ResetPosition();

		// Clear current list
		while (grid.transform.childCount > 0)
		{
			NGUITools.Destroy(grid.transform.GetChild(0).gameObject);
		}
		
		// activeCategory is set before the lookup, so an unknown category leaves an empty grid but
		// is still remembered as active.
		this.activeCategory = activeCategory;

		List<RecipeStatic> activeRecipeList;
		if (!recipeLists.TryGetValue(this.activeCategory, out activeRecipeList))
		{
			// When testing, implicit state means this may receive some unexpected values in this.activeCategory
			return;
		}

		// Player monsters on the current island are passed to each entry so it can show which
		// monsters want the crafted item.
		List<Game.Monster> monsters = Game.GameServerState.Instance.getPlayerMonsters(Game.GameServerState.Instance.getUIPlayer(), GameStateManager.Instance.GetCurrentIsland().getDatabaseID());

		foreach (RecipeStatic recipe in activeRecipeList)
		{
			// Create the recipe entry and initialize it
			GameObject recipeItem = NGUITools.AddChild(grid.gameObject, recipePrefab);
			
			BladeEntryRecipe recipeEntry = recipeItem.GetComponent<BladeEntryRecipe>();

			if (recipeEntry == null) {
				// A prefab instance without BladeEntryRecipe stops the loop, so any remaining
				// recipes get no entries.
				break;
			}

			// Init returns an existing queue item for this recipe, or null; it is used below to
			// decide whether the entry is locked.
			Game.Shared.Command.ServerCommand existingQueueItem = recipeEntry.Init(this, recipe);
			recipeEntry.SetMonsterWants(monsters, target.EntityStatic, recipe.getRewards()[0].getStaticData());

			recipeEntry.dragScrollView.scrollView = panel.GetComponent<UIScrollView>();

			// Set its name
			recipeItem.name = recipe.name;

			// Hovering an entry shows and hides the parent constructor menu's requirement frame.
			var parent = base.transform.parent.GetComponent<MenuConstructorScript>();
			recipeEntry.ShowInfo += parent.requirementFrame.Show;
			recipeEntry.HideInfo += parent.requirementFrame.Hide;

			recipeEntry.RecipeGrabbed += recipeEntry_RecipeGrabbed;

			DraggableUIElement draggable = recipeEntry.objectSprite.GetComponent<DraggableUIElement>();
			draggable.reparentTarget = reparentTarget;

			// Set it up for drag and drop
			recipeEntry.RecipeDropped += recipeEntry_RecipeDropped;

			// Destroy the entry if it's locked from here
			if (existingQueueItem != null)
			{
				if (recipe.getIsLocked(existingQueueItem.offer))
				{
					// DestroyImmediate removes the entry at once, so the Reposition call below
					// does not leave space for it.
					DestroyImmediate(recipeItem);
				}
			}
		}

		grid.Reposition();

		// Reset scroll position back to top
		grid.GetComponentInParent<UIScrollView>().ResetPosition();
    }

    /// <summary>
    /// Does nothing when the category is already shown or has no recipe list.
    /// </summary>
    public void SetCategory(Game.Shared.EntityType category)
	{
		if (activeCategory == category)
		{
			return;
		}

		if (!recipeLists.ContainsKey(category))
		{
			return;
		}

		InitializeGrid(category);
	}

	private void recipeEntry_RecipeGrabbed(BladeEntryRecipe entry)
	{
		if (RecipeGrabbed != null)
		{
			RecipeGrabbed(entry);
		}
	}

	public void CraftItemQueued(DraggableUIElement sender)
	{
		// Disallow drops until any popups are dismissed
		allowDropOnTarget = false;
	}

	/// <summary>
	/// A drop over the target builds a craft-queue command, applies the best offer and validates
	/// it; any other drop sends the sprite back. RecipeDropped is raised in both cases.
	/// </summary>
	private void recipeEntry_RecipeDropped(BladeEntryRecipe recipe)
	{
		if (recipe.DraggableUIElement.IsOver(target.gameObject))
		{
			// The target sprite for this item is contained within the droppable area, accept it.
			RecipeStatic recipeStatic = recipe.RecipeStatic;
			Game.Shared.Command.GameCraftQueueAdd command = Game.GameServerState.Instance.craftQueueAdd(target.InstanceItem, recipeStatic);
			Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(command, false);
			Game.GameServerState.Instance.applyOffer(command, offer);

			Game.Shared.Command.ServerCommand.ValidationCode validationCode = Game.GameServerState.Instance.commandValidate(command);
			// NONE means the command is valid: the cost is read first, the command is executed,
			// and the HUD is told which items were spent.
			if (validationCode == Game.Shared.Command.ServerCommand.ValidationCode.NONE)
			{
				// Calculate cost before we do the command, because some commands mutate the inventory (e.g. when we buy diamonds)
				List<InventoryEntity> cost = Game.GameServerState.Instance.commandCost(command);
				
				// Tell the server we want to enqueue
				Game.GameServerState.Instance.commandExecute(command);
				UIManager.Instance.hud.ItemRemoved(cost);
			}
			else if (validationCode == Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_LEVEL)
			{
				string preformatted = SOLVEDEXLocalization.Instance.getString("ERROR_INSUFFICIENT_LEVEL");
				Regex regex = new Regex("{REQUIRED_LEVEL}");
				// Replaces each {REQUIRED_LEVEL} placeholder in the localized text with the
				// recipe's level.
				string replaced = regex.Replace(preformatted, recipeStatic.getLevel().ToString());
				UIManager.Instance.DisplayNotification(replaced);
			}
			else if (validationCode == Game.Shared.Command.ServerCommand.ValidationCode.REQUIREMENTS_NOT_MET)
			{
				ShowMissingMaterialsPrompt(command, recipeStatic);
			}
			else if (validationCode == Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_CRAFTING_SLOTS)
			{
				Structure structure = target.InstanceItem as Structure;
				// A full queue (slot count equal to the structure's maxSlotCount) gets its own
				// message; otherwise the generic text for the validation code is shown.
				if (structure.craftingQueue.getSlotCount() == (structure.getStaticData() as StructureStatic).maxSlotCount)
				{
					UIManager.Instance.DisplayNotification("ERROR_QUEUE_SLOTS_FULL");
					AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
				}
				else {
					UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
					AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
				}
			}
			else
			{
				UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
				AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
			}
		}
		else
		{
			// Dropped outside the target, the dragged sprite returns to where it started.
			recipe.DraggableUIElement.ReturnToOrigin(false);
		}

		if (RecipeDropped != null)
		{
			RecipeDropped(recipe);
		}

		allowDropOnTarget = true;
	}

	/// <summary>
	/// Only works while the constructor menu is on top. Wraps the failed craft command in a diamond
	/// buy-missing command, saves it with the recipe, and opens one of two popups wired to the
	/// confirmation handler.
	/// </summary>
	public void ShowMissingMaterialsPrompt(Game.Shared.Command.GameCraftQueueAdd command, RecipeStatic recipeStatic)
	{
		if (UIManager.Instance.TopMenu().GetComponent<MenuConstructorScript>() == null)
		{
			return;
		}
		buyMissingCommand = Game.GameServerState.Instance.diamondBuyMissing(command);
		Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(buyMissingCommand, false);
		Game.GameServerState.Instance.applyOffer(buyMissingCommand, offer);

		string preformatted = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_BUY_MISSING_MATERIALS");
		Regex regex = new Regex("{DIAMOND_QUANTITY}");
		// The quoted diamond amount is the diamond cost of the original craft command.
		string replaced = regex.Replace(preformatted, Game.GameServerState.Instance.commandDiamondCost(command).ToString());
		confirmRecipe = recipeStatic;

		// True when every cost entry is coins or diamonds, and also when the cost list is empty;
		// only then is the buy-currency popup used instead of the buy-materials popup.
		bool canPurchaseInCoins = true;

		List<InventoryEntity> cost = Game.GameServerState.Instance.commandCost(command);

		foreach (var item in cost) {
			if (!Game.Shared.GameServerStateBase.isCoins(item) && !Game.Shared.GameServerStateBase.isDiamonds(item)) {
				canPurchaseInCoins = false;
				break;
			}
		}

		// Display the popup and register the event handler, suppressing buy diamonds if it can be bought in coins.
		GameObject popup = null;
		if (canPurchaseInCoins) {
			popup = UIManager.Instance.DisplayBuyCurrency("ERROR_INSUFFICIENT_CURRENCY", command);
		} else {
			popup = UIManager.Instance.DisplayBuyMaterials(replaced, command);
		}
		popup.GetComponent<BuyMaterialsConfirmationScript>().ConfirmationSubmitted += ConfirmationScript_ConfirmationSubmitted;

		// Also play the error sound while the popup is displayed
		AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);

		// Disallow drops until any popups are dismissed
		allowDropOnTarget = false;

        GameServerState.SendMetricEvent("buy_missing", "reason", "craft", "database_id", recipeStatic.getDatabaseID().ToString());
    }

	/// <summary>
	/// Does nothing unless the player confirmed. If the saved buy-missing command validates, it
	/// runs, the HUD diamond count is refreshed from the inventory, and the child command's cost is
	/// reported as spent. Otherwise a currency shortfall opens the buy-currency popup and other
	/// codes show an error.
	/// </summary>
	void ConfirmationScript_ConfirmationSubmitted(ConfirmationScript sender, ConfirmationScript.ConfirmationEventArgs args)
	{
		if (args.confirmed && confirmRecipe != null)
		{
			// Tell the server we want to buy the missing materials and then execute the previously-declined command
			Game.Shared.Command.ServerCommand.ValidationCode code = Game.GameServerState.Instance.commandValidate(buyMissingCommand);
			if (code == Game.Shared.Command.ServerCommand.ValidationCode.NONE)
			{
				Game.GameServerState.Instance.commandExecute(buyMissingCommand);
				UIManager.Instance.hud.GetComponent <HUDScript>().SetDiamonds(Game.GameServerState.Instance.getPlayerInventory().count(Game.Shared.GameServerStateBase.DiamondsID()));

				List<InventoryEntity> cost = Game.GameServerState.Instance.commandCost(buyMissingCommand.ChildCommand);
				UIManager.Instance.hud.ItemRemoved(cost);
			}
			else
			{
				if (code == Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY) {
					UIManager.Instance.DisplayBuyCurrency("ERROR_" + code.ToString(), buyMissingCommand);
				} else {
					UIManager.Instance.DisplayNotification("ERROR_" + code.ToString());
				}

				// Also play the error sound when we can't cover the missing materials
				AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
			}
		}
	}

	/// <summary>
	/// Sorts by ascending recipe level, with base time as the tie-breaker. For example, level 3
	/// comes before level 5, and at equal levels a 30-second recipe comes before a 60-second one.
	/// </summary>
	public static int LevelSort(Transform a, Transform b)
	{
		var recA = a.GetComponent<BladeEntryRecipe>().RecipeStatic;
		var recB = b.GetComponent<BladeEntryRecipe>().RecipeStatic;

		int levelA = recA.getLevel();
		int levelB = recB.getLevel();
		int comparison = 0;

		if (levelA != levelB)
		{
			comparison = levelA.CompareTo(levelB);
		}
		else
		{
			// try time
			comparison = recA.getBaseTime().CompareTo(recB.getBaseTime());
		}

		return comparison;
	}
}
