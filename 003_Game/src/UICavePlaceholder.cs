/*
 * Stands in for a cave entity, choosing an animation by the replaced entity's width and, when
 * selected, showing a display for the cave's collected monster and focusing the camera helper on
 * itself.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using UnityCommon.Anim2D;

public class UICavePlaceholder : UIPlaceholder {
	[ShowInInspector]
	public GameObject caveMonsterDisplayPrefab;
	[ShowInInspector]
	public AnimData2D anim1x1;
	[ShowInInspector]
	public AnimData2D anim2x2;
	[ShowInInspector]
	public AnimData2D anim3x3;

	UICave sourceCave;
	MonsterDisplayWidget caveMonsterDisplay;

	public void Init(UIGameEntity replacing, UICave source)
	{
		sourceCave = source;
		// Base initialisation with the replaced entity runs before the animation renderer is used.
		Init(replacing);

		AnimData2D animData = null;
		// Widths 1 to 3 pick the matching animation; any other width keeps the renderer's current
		// animation data.
		switch(replacing.Width)
		{
			case 1:
				animData = anim1x1;
			break;
			case 2:
				animData = anim2x2;
			break;
			case 3:
				animData = anim3x3;
			break;
			default:
			break;
		}

		if(animData != null)
		{
			GetAnimRenderer().SetAnimData(animData);
		}
	}

	public override void Select()
	{
		// We override the selection allow placeholders to focus themselves
		base.Select();
		// The widget is created only on the first selection whose cave results hold a world
		// entity; Deselect hides it but keeps the reference, so later selections do not recreate
		// it.
		if(caveMonsterDisplay == null) 
		{
			Game.Shared.CaveResults caveResults = Game.GameServerState.Instance.resultsCaveCollect(sourceCave.InstanceItem as Game.Structure);
			
			// if worldEntity is present in the store, display to the player
			if( caveResults != null && caveResults.worldEntity != null)
			{
				// The widget is parented under the HUD's world element root.
				caveMonsterDisplay = NGUITools.AddChild(UIManager.Instance.hud.UIWorldElementRoot, caveMonsterDisplayPrefab ).GetComponent<MonsterDisplayWidget>();
				caveMonsterDisplay.Init(this, caveResults.worldEntity.getStaticData());
			}
		}

		UIFocusEntity uiFocusEntity = GetComponent<UIFocusEntity>();
		if(uiFocusEntity != null)
		{
			uiFocusEntity.Focus(this);
		}
	}

	public override void Deselect()
	{
		base.Deselect();
		if(caveMonsterDisplay != null)
		{
			caveMonsterDisplay.Hide();
		}
	}
}
