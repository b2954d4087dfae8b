/*
 * Plays a full-screen animated transition while a monster teleports to another island. Awake plays
 * the preload clip, turns off UI touch and mouse input, and mutes the audio when ambience is
 * muted. TransitionToIsland loads the monster's core-island data into babyAnim and its
 * destination-island data into adultAnim, then fires the TransitionIn trigger. BeginLoad
 * subscribes to island-load completion and starts the teleport; the completion handler sets
 * IslandLoaded on the animator. TransitionDone restores input, unloads the tracked data and
 * destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game;

public class TeleporterTransition : MonoBehaviour
{
	public UnityCommon.Anim2D.AnimRenderer2D babyAnim;
	public UnityCommon.Anim2D.AnimRenderer2D adultAnim;

	Game.Structure originStructure;
	Game.Monster monsterInstance;
	int islandId;
    Animator animator;
	/// <summary>
	/// Holds the destination-island data references that are loaded, so TransitionDone can unload
	/// them.
	/// </summary>
	private MonsterDataIslandRefList MonsterIslandRefList = new MonsterDataIslandRefList();

    void Awake()
    {
        animator = GetComponent<Animator>();    

        if(animator != null)
        {
            animator.Play("anim_teleport_preload");
        }


        UICamera uiCamera = UICamera.mainCamera.GetComponent<UICamera>();
        uiCamera.useTouch = false;
        uiCamera.useMouse = false;

		if(GameServerState.Instance.getPlayerOptions().MuteAmbience)
		{
			this.GetComponent<AudioSource>().mute = true;
		}
	}

	void GameStateManager_IslandLoadComplete()
	{
		Debug.Log ("TELEPORTER TRANSITION: Load complete.");
        animator.SetBool("IslandLoaded", true);
		
	}

	public void TransitionToIsland( Game.Structure structure, Monster monster, int islandId )
	{
		StartCoroutine (TransitionToIslandAsync (structure, monster, islandId));
	}

	public IEnumerator TransitionToIslandAsync( Game.Structure structure, Monster monster, int islandId )
	{
		originStructure = structure;
		monsterInstance = monster;
		this.islandId = islandId;

		MonsterDataContainer MonsterData = GameServerState.Instance.getStaticData().monsterContainer(monster.getStaticData().getDatabaseID());

		PlayerStateStatic pss = GameServerState.Instance.getStaticData().getPlayerStaticState();
		int coreIslandId = pss.getCoreIslandId();
		// Each island entry is checked against both the core island and the destination island,
		// and loads one animation for each that matches.
		foreach(MonsterDataContainer.IslandEntry ie in MonsterData.IslandData)
		{
			IslandDataContainer islandcontainer = GameServerState.Instance.getStaticData().islandContainer(ie.island.Id);
			if(islandcontainer.getDatabaseID() == coreIslandId)
			{
				MonsterDataIsland mdi = null;
				
				DLC.WaitForObjLoadRequest<MonsterDataIsland> r = new DLC.WaitForObjLoadRequest<MonsterDataIsland>(ie.data.IslandMonsterData);
				// Yielding the load request waits for the asynchronous load to finish before
				// Result is read.
				yield return r;
				mdi = r.Result;
				babyAnim.FaceCamera = false;
				babyAnim.SortingLayerName = "HUD";
				// The animation asset is instantiated as a copy, so setting Looping does not
				// change the shared asset.
				UnityCommon.Anim2D.AnimData2D animData = (UnityCommon.Anim2D.AnimData2D) Instantiate<UnityCommon.Anim2D.AnimData2D>(mdi.DefaultAnimation);
				animData.Looping = true;
				babyAnim.SetAnimData(animData, -999999, null, null );
				
				Vector3 cameraCenter = babyAnim.AnimController.GetNodePosition(babyAnim.AnimController.FindNodeIDByName("controlpoint_cameracenter") );
				babyAnim.transform.localRotation = Quaternion.identity;
				
			}
			else if(islandcontainer.getDatabaseID() == islandId)
			{
				MonsterDataIsland mdi = null;
				
				DLC.WaitForObjLoadRequest<MonsterDataIsland> r = new DLC.WaitForObjLoadRequest<MonsterDataIsland>(ie.data.IslandMonsterData);
				yield return r;
				// Only the destination-island data is tracked for unloading.
				MonsterIslandRefList.Add(ie.data.IslandMonsterData);
				mdi = r.Result;
				adultAnim.FaceCamera = false;
				adultAnim.SortingLayerName = "HUD";
				UnityCommon.Anim2D.AnimData2D animData = (UnityCommon.Anim2D.AnimData2D) Instantiate<UnityCommon.Anim2D.AnimData2D>(mdi.DefaultAnimation);
				animData.Looping = true;
				adultAnim.SetAnimData(animData, -999999, null, null );
				
				Vector3 cameraCenter = adultAnim.AnimController.GetNodePosition(adultAnim.AnimController.FindNodeIDByName("controlpoint_cameracenter") );
				adultAnim.transform.localRotation = Quaternion.identity;
				
			}
		}
		
		animator.SetTrigger("TransitionIn");
	}
	
	public void BeginLoad()
	{
		Debug.Log ("TELEPORTER TRANSITION: Beginning load.");
        // Subscribing before TeleportMonster starts the load means the handler also sees a
        // completion raised during that call.
        GameStateManager.Instance.IslandLoadComplete += GameStateManager_IslandLoadComplete;
		UIManager.Instance.hud.TeleportMonster(originStructure, monsterInstance, islandId);
	}

	public void TransitionDone()
	{
		Debug.Log ("TELEPORTER TRANSITION: Popping.");
        animator.SetTrigger("ReadyToPop");
        // Removes the load handler and turns UI touch and mouse input back on, undoing Awake and
        // BeginLoad.
        GameStateManager.Instance.IslandLoadComplete -= GameStateManager_IslandLoadComplete;
        UICamera uiCamera = UICamera.mainCamera.GetComponent<UICamera>();
        uiCamera.useTouch = true;
        uiCamera.useMouse = true;

		MonsterIslandRefList.Unload();
		Destroy(this.gameObject);
	}
}
