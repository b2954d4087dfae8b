/*
 * Runs the breeding structure. When nothing is queued, selection opens a menu for picking two
 * monsters, and BreedMonsters submits the breed command. While a breed is unfinished, two egg
 * slots under eggDropRoot show the parents' eggs and keep their sorting layer and order in step
 * with the structure's renderer. CollectRewards offers the result to each hatchery of the grid
 * chunk's owner in turn and stops at the first that accepts it.
 */
using System.Collections.Generic;
using UnityEngine;

using Sirenix.OdinInspector;

public class UIBreedingGround : UIStructure
{
	public override string EntityName
	{
		// Returns a localization key rather than display text.
		get { return "ENTITY_NAME_BREEDINGGROUND"; }
	}
	
	public override StructureType StructType
	{
		get { return StructureType.Breeding; }
	}

	[ShowInInspector]
	public GameObject eggDropRoot;
	[ShowInInspector]
	public GameObject notificationPrefab;
	[ShowInInspector]
	public Shader Anim2DNormalAlpha;

	/// <summary>
	/// Created in Awake and filled in Start from the children of eggDropRoot. UpdateEggDropSlots
	/// reads only the first two entries.
	/// </summary>
	private List<GameObject> eggDropSlots;

	//--------------------------------------------------------------------------------
	protected override void Start()
	//--------------------------------------------------------------------------------
	{
		// Slots are gathered and filled before base.Start runs.
		GatherEggDropSlots();
		UpdateEggDropSlots();
		base.Start();
	}

	//--------------------------------------------------------------------------------
	protected override void Awake()
	//--------------------------------------------------------------------------------
	{
		// Created before base.Awake, so the list exists before Start gathers into it.
		eggDropSlots = new List<GameObject>();
		base.Awake();
	}

	//--------------------------------------------------------------------------------
	protected override void InitEntitySpriteAnchors()
	//--------------------------------------------------------------------------------
	{
		base.InitEntitySpriteAnchors();
	}

	private void GatherEggDropSlots()
	{
		// Cleared first, so a repeated gather does not duplicate slots.
		eggDropSlots.Clear();

		// Every child is scaled to 0.6 on all axes, overriding its own scale.
		Vector3 eggSlotScale = new Vector3( .6f, .6f, .6f );
		for( int i = 0; i < eggDropRoot.transform.childCount; i++ )
		{
			eggDropRoot.transform.GetChild(i).gameObject.transform.localScale = eggSlotScale;

			eggDropSlots.Add(eggDropRoot.transform.GetChild(i).gameObject);
		}
	}

	//--------------------------------------------------------------------------------
	protected override void UpdateResultSlotContent()
	//--------------------------------------------------------------------------------
	{
		base.UpdateResultSlotContent();

		UpdateEggDropSlots();

		// Turn off shimmer and flash since the results popup shows the actual results
		for(int i = 0; i < resultSlots.Count; i++)
		{
			resultSlots[i].displayEffects = false;
		}
	}

	void UpdateEggDropSlots()
	{
		// Fewer than two slots leaves the sprites untouched.
		if(eggDropSlots.Count < 2)
		{
			return;
		}

		Game.CraftingProgress progress;
		Game.GameServerState.Instance.craftingProgress(this.InstanceItem, out progress);

		// monster1 and monster2 of the breed results are cast to MonsterStatic, and their Egg data
		// supplies the displayed sprites.
		Game.Shared.BreedResults results = Game.GameServerState.Instance.resultsBreedCollect(InstanceItem as Game.Structure);

		var eggDropSlot = eggDropSlots[0].GetComponent<SpriteRenderer>();
		var eggDropSlot2 = eggDropSlots[1].GetComponent<SpriteRenderer>();

		// An egg shows while something is queued and not all of it is complete. For example,
		// queued 1 and complete 0 shows it, while queued 1 and complete 1 clears it. The sprite is
		// set only when the slot is empty, so a new Material is built once per breed, not on every
		// update.
		if(progress.queued > 0 && progress.queued != progress.complete && results.monster1 != null)
		{
			if(eggDropSlot.sprite == null)
			{
				Game.MonsterStatic parent = results.monster1 as Game.MonsterStatic;
				
				eggDropSlot.sprite = parent.Egg.sprite;
				// The material uses the Anim2DNormalAlpha shader, takes the sprite's texture as
				// its main texture and the egg's alpha texture as "_Alpha".
				eggDropSlot.material = new Material(Anim2DNormalAlpha);
				eggDropSlot.material.mainTexture = parent.Egg.sprite.texture;
				eggDropSlot.material.SetTexture("_Alpha", parent.Egg.alpha);
			}
		}
		else
		{
			eggDropSlot.sprite = null;
		}

		if(progress.queued > 0 && progress.queued != progress.complete && results.monster2 != null)
		{
			if(eggDropSlot2.sprite == null)
			{
				Game.MonsterStatic parent2 = results.monster2 as Game.MonsterStatic;
				
				eggDropSlot2.sprite = parent2.Egg.sprite;
				eggDropSlot2.material = new Material(Anim2DNormalAlpha);
				eggDropSlot2.material.mainTexture = parent2.Egg.sprite.texture;
				eggDropSlot2.material.SetTexture("_Alpha", parent2.Egg.alpha);
			}
		}
		else
		{
			eggDropSlot2.sprite = null;
		}
	}

	//--------------------------------------------------------------------------------
	protected override void CollectRewards()
	//--------------------------------------------------------------------------------
	{
		// Tries each hatchery with a breeder-collect command. The first one that validates gets
		// the egg: slots refresh, the pad is deselected, the collect event fires and that hatchery
		// is ticked before returning. If none validates, including when there are no hatcheries,
		// the nursery-full notice and error sound play.
		foreach(UIHatchery uiHatchery in GridObj.GridChunk.Owner.Hatcheries)
		{
			Game.Shared.Command.GameBreederCollect gameBreederCollectCommand = Game.GameServerState.Instance.breederCollect(InstanceItem, uiHatchery.InstanceItem);
			Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(gameBreederCollectCommand);
			Game.GameServerState.Instance.applyOffer(gameBreederCollectCommand, offer);

			if(Game.GameServerState.Instance.isValidCommand(gameBreederCollectCommand))
			{
				Game.GameServerState.Instance.commandExecute(gameBreederCollectCommand);

				UpdateEggDropSlots();

				UpdateResultSlotContent();
				if(Grid.SelectedEntity == this)
					Grid.DeselectEntity();

				TriggerOnCraftCollect(this, null);

				// Tick the hatchery so it collects the egg
				uiHatchery.Tick();

				return;
			}
		}

		UIManager.Instance.DisplayNotification("NOTIFICATION_NURSERY_FULL");
		AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError);
	}

	//--------------------------------------------------------------------------------
	protected override void DisplayMenu()
	//--------------------------------------------------------------------------------
	{
		Game.CraftingProgress progress;
		bool display_progress = Game.GameServerState.Instance.craftingProgress(InstanceItem, out progress);
		// The menu opens only when nothing is queued; otherwise selecting does nothing here.
		if(progress.queued == 0)
		{
			activeMenu = UIManager.Instance.PushMenu("menu_breeding", null);
			BreedingMenuScript breedscript = activeMenu.GetComponent<BreedingMenuScript>();

			breedscript.target = this;
			breedscript.Init();
		}
	}
	
	//--------------------------------------------------------------------------------
	void OnPress(bool isDown)
	//--------------------------------------------------------------------------------
	{
		// A press while this object is the top menu pops it.
		if(isDown && UIManager.Instance.TopMenu() == this)
		{
			UIManager.Instance.PopMenu();
			return;
		}
	}
	
	//--------------------------------------------------------------------------------
	public void BreedMonsters(List<Game.Entity> monsterIds)
	//--------------------------------------------------------------------------------
	{
		// Reads only the first two entries, so the list needs at least two monsters. After
		// execution, the context is queued again through SelectedContext, which rereads crafting
		// progress.
		Game.Shared.Command.GameBreederBreed gameBreederBreedCommand = Game.GameServerState.Instance.breederBreed(InstanceItem, monsterIds[0], monsterIds[1]);
		Game.Shared.Offer offer = Game.GameServerState.Instance.findBestOffer(gameBreederBreedCommand);
		Game.GameServerState.Instance.applyOffer(gameBreederBreedCommand, offer);

		if( Game.GameServerState.Instance.isValidCommand( gameBreederBreedCommand, /* hold_monsters = */ true ))
		{
			Game.GameServerState.Instance.commandExecute(gameBreederBreedCommand);
			UpdateEggDropSlots();
			UIManager.Instance.hud.contextbar_.QueueContext(gameObject, this, SelectedContext());
		}
	}

	//--------------------------------------------------------------------------------
	protected override Game.ContextStatic SelectedContext()
	//--------------------------------------------------------------------------------
	{
		Game.CraftingProgress progress;
		bool display_progress = Game.GameServerState.Instance.craftingProgress(InstanceItem, out progress);

		// The idle context when the queue is empty, the active context otherwise.
		return progress.queued == 0 ? selectedContext : activeContext;
	}

	//--------------------------------------------------------------------------------
	protected override string GetUpgradeStat()
	//--------------------------------------------------------------------------------
	{
		Game.Shared.XPTable baseTable = (InstanceItem.getStaticData() as Game.StructureStatic).levelSpeed.Object;
		// Shows the speed table's percentages minus 100 for the current and next level. For
		// example, 110 and 125 give "10% -> 25%".
		int val2 = baseTable.tableValueAsPercent(InstanceItem.getLevel() + 1) - 100;
		return (baseTable.tableValueAsPercent(InstanceItem.getLevel()) - 100).ToString() + "% -> " + val2.ToString() + "%";
	}

	//--------------------------------------------------------------------------------
	public override void SetAnimSortingLayer( string sortingLayerName )
	//--------------------------------------------------------------------------------
	{
		base.SetAnimSortingLayer(sortingLayerName);
		// Children without a SpriteRenderer are skipped.
		for( int i = 0; i < eggDropRoot.transform.childCount; i++ )
		{
			SpriteRenderer eggSprite = eggDropRoot.transform.GetChild(i).GetComponent<SpriteRenderer>();
			if(eggSprite != null)
			{
				eggSprite.sortingLayerName = sortingLayerName;
			}
		}
	}
	
	//--------------------------------------------------------------------------------
	public override void UpdateAnimSortOrder()
	//--------------------------------------------------------------------------------
	{
		base.UpdateAnimSortOrder();

		if(GetAnimRenderer() != null)
		{
			int baseAnimSortOrder = GetAnimRenderer().SortingLayerOrder;
			for( int i = 0; i < eggDropRoot.transform.childCount; i++ )
			{
				SpriteRenderer eggSprite = eggDropRoot.transform.GetChild(i).GetComponent<SpriteRenderer>();
				if(eggSprite != null)
				{
					// Eggs take the renderer's order plus one so they draw above it. For example,
					// 40 gives 41.
					eggSprite.sortingOrder = baseAnimSortOrder + 1;
				}
			}
		}
	}

	//--------------------------------------------------------------------------------
	public override void OnEntityLifted()
	//--------------------------------------------------------------------------------
	{
		base.OnEntityLifted();

		if(GetAnimRenderer() != null)
		{
			// Lifted eggs follow the renderer's current sorting layer.
			string puckSortLayer = GetAnimRenderer().SortingLayerName;
			for( int i = 0; i < eggDropRoot.transform.childCount; i++ )
			{
				SpriteRenderer eggSprite = eggDropRoot.transform.GetChild(i).GetComponent<SpriteRenderer>();
				if(eggSprite != null)
				{
					eggSprite.sortingLayerName = puckSortLayer;
				}
			}
		}
	}

	//--------------------------------------------------------------------------------
	public override GameObject CreateNotificationObject()
	//--------------------------------------------------------------------------------
	{
		// The prefab must carry a NotificationIcon. The icon is initialised, reparented and
		// registered before being returned.
		GameObject ntflo = GameObject.Instantiate( notificationPrefab );
		NotificationIcon ni = ntflo.GetComponent<NotificationIcon>( );
		ni.Init( this );
		ReparentNotifiation( ntflo );
		RegisterNotification( ni );

		return ntflo;
	}
}
