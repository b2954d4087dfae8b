/*
 * Shows the info panel for an entity on the grid, with title, description, an animation or icon,
 * and a stat page. For monsters it adds gene entries, a rename field and, on the core island only,
 * the island list. Awake moves both frames one screen width to the right and records the
 * positions, so Show slides them in and Pop slides them back. A rename goes through ValidateName
 * before a rename command is priced, validated and executed.
 */
using UnityEngine;
using UnityCommon;
using UnityCommon.Anim2D;
using UnityCommon.Singleton;
using System;
using Game;
using Game.Shared;
using DLC;
using Game.Shared.Command;

public class InfoMenuScript : MenuScript {
	public enum InfoPage
	{
		BIO,
		STATS,
	}

	enum ValidateResult {
		ERROR,
		ERROR_BAD_WORD,
		SUCCESS
	}

	/// <summary>
	/// The lag between the two frames' slides: the island frame follows on show, and the object
	/// frame follows on pop.
	/// </summary>
	const float TWEEN_DELAY = 0.15f;

	const int TAB_DEPTH_BACK = 2;
	const int TAB_DEPTH_FRONT = 7;

	const int MAX_NAME_LENGTH = 15;

	public GameObject monsterGenePrefab;
	
	public GameObject objectFrame;
	public GameObject islandFrame;
	public UILabel objectTitle;
	public UILabel objectDescription;
	public UI2DSprite objectSprite;
	public UI2DSprite objectSubsprite;
	public StatPageScript statPage;
	public UIGrid monsterGenes;
	public UIInput nameInput;
	public UIWidget objectAnimBounds;
	public UI2DSprite pencilSprite;
	public AnimRenderer2D objectAnim;
	public MonsterInfoIslandList islandList;

	TweenPosition objectTween;
	TweenPosition islandTween;

	bool deselectOnPop = true;

	/// <summary>
	/// Loads structure animations asynchronously. Its callback may arrive after this menu is gone.
	/// </summary>
	private GlobalLookupManager.ObjLoadRequestManager<AnimData2D> requestManager = new GlobalLookupManager.ObjLoadRequestManager<AnimData2D>();

	protected override void Start()
	{
		UIManager.Instance.hud.contextbar_.Disable();
	}


	protected override void Awake()
	{
		base.Awake();

		objectTween = objectFrame.GetComponent<TweenPosition>();
		islandTween = islandFrame.GetComponent<TweenPosition>();

		// The order matters here. The end values are captured at the laid-out position before the
		// shift, and the start values after it. The tweens therefore run from off-screen to the
		// layout.
		objectTween.SetEndToCurrentValue();
		islandTween.SetEndToCurrentValue();

		// The panel width is multiplied by the pixel-size adjustment to convert it into local
		// units, so the frame lands one full screen to the right.
		objectFrame.transform.localPosition = new Vector3(objectFrame.transform.localPosition.x + (UIManager.Instance.GetComponent<UIPanel>().width * UIRoot.GetPixelSizeAdjustment(gameObject)), objectFrame.transform.localPosition.y, objectFrame.transform.localPosition.z);
		islandFrame.transform.localPosition = new Vector3(islandFrame.transform.localPosition.x + (UIManager.Instance.GetComponent<UIPanel>().width * UIRoot.GetPixelSizeAdjustment(gameObject)), islandFrame.transform.localPosition.y, islandFrame.transform.localPosition.z);

		objectTween.SetStartToCurrentValue();
		islandTween.SetStartToCurrentValue();
	}

	public void Init(UIGameEntity targetEntity)
	{
		// A placeholder is swapped for the entity it replaces, so every later read in this menu
		// uses the real entity.
		if (targetEntity is UIPlaceholder)
			target = (targetEntity as UIPlaceholder).ReplacingEntity;
		else
		{
			target = targetEntity;
		}


		EntityStatic targetStatic = target.InstanceItem.getStaticData();

		objectTween.enabled = true;
		islandTween.enabled = true;

		if (target.InstanceItem is Monster)
		{
			objectTitle.text = (target.InstanceItem as Monster).getName();
		}
		else
		{
			objectTitle.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(targetStatic.getName());
		}

		string description = string.Empty;
		// A monster viewed off the core island gets the description for the current island's ID.
		// Everything else uses the default description.
		if (target.EntityStatic.getType() == EntityType.MONSTER && GameStateManager.Instance.GetCurrentIsland().IslandInfo != GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland())
		{ 
			description = (targetStatic as MonsterStatic).getDescription(GameStateManager.Instance.GetCurrentIsland().IslandInfo.getDatabaseID());
		}
		else
		{
			description = targetStatic.getDescription();
		}

		objectDescription.text = SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(description);

		objectAnim.SortingLayerName = "HUD";
		
		if (target is UIStructure)
		{
			LevelAnimation levelAnim = ((UIStructure)target).GetDefaultAnim();

			// With no level animation, or an empty lookup, the static icon is shown and the
			// animation is hidden.
			if (levelAnim == null || levelAnim.animationLookup.Count == 0)
			{
				objectSprite.enabled = true;
				objectSprite.load(targetStatic.IconRef);
               	objectAnim.gameObject.SetActive(false);
			}
			else
			{
				objectSprite.enabled = false;
                requestManager.startRequest(this, levelAnim.GetAnimation(target.InstanceItem.getLevel()), delegate (ObjectRef<AnimData2D> objRef, AnimData2D o)
                {
                    // Unity's overloaded null check is true here if the menu was destroyed before
                    // the load finished.
                    if (this == null)
                    {
                        return;
                    }

                    if (o != objectAnim.AnimData)
                    {
                        SetAnimation(o);
                    }

					// AnimLoaded runs even when the same data is already set, so the fit scale is
					// recomputed either way.
					AnimLoaded();
                });
			}
		}
		else
		{
			SetAnimation(target.GetDefaultAnim());
			AnimLoaded();

			objectSprite.enabled = false;
		}

		IslandStatic castleIsland = GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland();
		bool shouldDisplayIslandList = GameStateManager.Instance.GetCurrentIsland().getDatabaseID() == castleIsland.getDatabaseID();
		
		if (targetStatic is MonsterStatic)
		{
			MonsterStatic monster = targetStatic as MonsterStatic;
			
			objectSubsprite.sprite2D = monster.Egg;

			for (int i = 0; i < monster.getSortedGenes().Count; i++)
			{
				GeneEntryScript displayGene = NGUITools.AddChild(monsterGenes.gameObject, monsterGenePrefab).GetComponent< GeneEntryScript >();
				displayGene.Init(monster.getSortedGenes()[i]);
			}
			
			
			monsterGenes.Reposition();
			monsterGenes.gameObject.SetActive(true);

			nameInput.enabled = true;
			// The rename field starts with the displayed name, which ValidateName later treats as
			// "unchanged".
			nameInput.value = objectTitle.text;
			nameInput.defaultText = objectTitle.text;
			nameInput.characterLimit = MAX_NAME_LENGTH;
			pencilSprite.gameObject.SetActive(true);

		}
		else
		{
			pencilSprite.gameObject.SetActive(false);
			// For non-monsters the input's collider is disabled, so the name cannot be tapped for
			// editing.
			nameInput.gameObject.GetComponent<BoxCollider>().enabled = false;
		}
		
		if (targetStatic is MonsterStatic && shouldDisplayIslandList)
		{
			islandList.Init( targetStatic as MonsterStatic );
		}
		else
		{
			islandFrame.SetActive(false);
			// Without the island list, the object frame's slide ends at x = 0 instead of beside
			// the island frame.
			objectTween.to = new Vector3(0, objectTween.to.y, objectTween.to.z);
		}

		statPage.Init(target);
		
		ScaleToScreen();
		Show();
	}

	private void AnimLoaded()
	{
		MeshFilter meshFilter = null;
		if (target is UIMonster)
		{
			var monster = (UIMonster)target;
			// Monster meshes sit on DisplayGO rather than on the entity itself.
			meshFilter = monster.DisplayGO.GetComponent<MeshFilter>();
		}
		else
		{
			meshFilter = target.GetComponent<MeshFilter>();
		}

		objectAnim.transform.localPosition = new Vector3(objectAnim.transform.localPosition.x, objectAnim.transform.localPosition.y, -1);


		objectAnim.transform.localRotation = Quaternion.identity;
		// The base scale is 100. The fit factor below can only shrink it.
		objectAnim.transform.localScale = new Vector3(100, 100, 100);

		if (objectAnim.AnimData != null && meshFilter != null)
		{
			var animSize = objectAnim.AnimData.size;

			// The animation size is multiplied by the mesh's half extents before it is compared
			// with the bounds widget.
			animSize = new Vector2(animSize.x * meshFilter.mesh.bounds.extents.x, animSize.y * meshFilter.mesh.bounds.extents.y);

			var b = objectAnimBounds.localSize;
			var factor = b.DividedBy(animSize);
			// Clamp01 limits each factor to 1, so the animation is never enlarged. The smaller
			// factor keeps the aspect ratio. Example: bounds 200×300 and size 400×200 give factors
			// 0.5 and 1.5, clamped to 0.5 and 1, so the scale becomes 100 × 0.5 = 50.
			factor = new Vector2(Mathf.Clamp01(factor.x), Mathf.Clamp01(factor.y));

			objectAnim.transform.localScale *= factor.x < factor.y ? factor.x : factor.y;
		}
	}



	void SetAnimation (AnimData2D animData)
	{
		// Object.Instantiate makes a copy, so setting Looping does not touch the shared asset.
		animData = Instantiate(animData);
		animData.Looping = true;
		objectAnim.SetAnimData(animData);
	}


	public override void Show()
	{
		base.Show();
		// When the island frame is shown it starts TWEEN_DELAY after the object frame.
		if (islandFrame.activeSelf )
		{
			objectTween.delay = 0;
			islandTween.delay = TWEEN_DELAY;
		}
		else
		{
			objectTween.delay = 0;
		}

		objectTween.PlayForward();
		islandTween.PlayForward();
	}


	public override void Pop()
	{	
		base.Pop();

		UIManager.Instance.hud.contextbar_.ShowDefault();
		UIManager.Instance.hud.contextbar_.Enable();

		// Completion waits for the object tween. That tween carries the delay when both frames are
		// shown, so it ends last.
		EventDelegate.Add(objectTween.onFinished, TransitionComplete);

		if (islandFrame.activeSelf )
		{
			islandTween.delay = 0;
			objectTween.delay = TWEEN_DELAY;
		}
		else
		{
			objectTween.delay = 0;
		};

	
		objectTween.PlayReverse();
		islandTween.PlayReverse();

		TweenAlpha tweenAlpha = GetComponentInChildren<TweenAlpha>();
		if (tweenAlpha)
		{
			// The fade is given the object tween's duration, so it ends with the slide.
			tweenAlpha.duration = objectTween.duration;
			tweenAlpha.PlayReverse();
		}
	}

	public void CloseButtonPressed()
	{
		// A selected target is deselected through its grid instead of this menu being popped
		// directly.
		if (target.IsSelected)
		{
			target.Grid.DeselectEntity();
		}
		else
		{
			UIManager.Instance.PopSpecificMenu(gameObject);
		}
	}

	ValidateResult ValidateName(string s)
	{
		// && binds tighter than ||, so the result is ERROR for an empty name or for a monster's
		// unchanged name. Neither case shows a notification.
		if (String.IsNullOrEmpty(s) || target.InstanceItem is Monster && (target.InstanceItem as Monster).getName() == s)
			return ValidateResult.ERROR;

		// The bad-word check is skipped when no WordFilter instance exists.
		if (WordFilter.Instance != null && WordFilter.Instance.IsBadString(s))
			return ValidateResult.ERROR_BAD_WORD;

		return ValidateResult.SUCCESS;
	}



	public void RequestNameChange()
	{
		nameInput.RemoveFocus();
		
		if (!(target is UIMonster))
			return;

		string oldName = (target.InstanceItem as Monster).getName();
		
		ValidateResult result = ValidateName(nameInput.value);
		if (result != ValidateResult.SUCCESS)
		{
			if (result == ValidateResult.ERROR_BAD_WORD)
				UIManager.Instance.DisplayNotification("ERROR_BAD_WORD");
			
			// On rejection, both the label and the value are reset to the old name.
			nameInput.label.text = oldName;
			nameInput.value = oldName;
			return;
		}

		Debug.Log("Requesting name change: ");
		
		// The best offer is applied to the command before it is validated with isValidCommand(…,
		// true). Only a valid command is executed.
		GameEntityRename nameRequest = GameServerState.Instance.renameEntity( target.InstanceItem.getInstanceId(), nameInput.value);		
		
		Offer offer = GameServerState.Instance.findBestOffer(nameRequest, false);
		
		GameServerState.Instance.applyOffer(nameRequest, offer);
		
		if (GameServerState.Instance.isValidCommand(nameRequest, true))
		{
			GameServerState.Instance.commandExecute(nameRequest);
		}
		
		// The default text takes the new value even when the command was not executed.
		nameInput.defaultText = nameInput.value;
	}
	
	public override void AndroidBackPressed ()
	{
		base.AndroidBackPressed ();
		// The back press re-selects the target on its grid.
		target.Grid.AttemptSelectEntity(target, false);
		deselectOnPop = false;
	}

}
