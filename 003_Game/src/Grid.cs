/*
 * Runs an island's tile grid as a Unity component: it maps screen taps to chunk cells, selects
 * entities, and drives the lift, drag, confirm and cancel cycle for moving, buying, restoring,
 * selling and storing entities through GameServerState commands. Each server action follows the
 * same steps: build a command, apply an offer, validate, and only then execute and update the
 * scene. A placement starts when LiftGameEntity, or CreateEntityAtAsync with isMoving, sets
 * movingEntity and draws the overlay. It ends when ConfirmPlaceObject or CancelPlaceObject raises
 * ObjectPlacementSubmission to the subscribed handler, which unsubscribes itself. SyncGridToData
 * rebuilds every chunk from server data in a time-sliced coroutine, loading prefabs through a
 * reference-counted cache and optional loading placeholders.
 */
using DLC;
using Game;
using Game.Shared;
using Game.Shared.Command;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityCommon.Singleton;
using UnityEngine;

public class Grid : MonoBehaviour, Game.IslandService {
   private const float TIME_TO_SELECT = 0.5f;
   private const int TOUCH_THRESHOLD = 20;
   /// <summary>
   /// World size of one cell along x. RebuildColliders uses it to size each chunk collider, and
   /// CastRayToGrid divides by it to turn a hit point into a cell index.
   /// </summary>
   [Range(0, 1024)] public float tileWidth = 1.0f;
   /// <summary>
   /// World size of one cell along z, used the same way as tileWidth for the grid's second axis.
   /// </summary>
   [Range(0, 1024)] public float tileHeight = 1.0f;
   /// <summary>
   /// Start copies minZoom and maxZoom into the main camera's CameraScroller and zooms to their
   /// midpoint. With the defaults that midpoint is (1.0 + 0.35) / 2 = 0.675.
   /// </summary>
   [Range(0, 3)]
   public float minZoom = 0.35f;
   [Range(0, 3)]
   public float maxZoom = 1.0f;
   /// <summary>
   /// Replaced in Start and Init by every GridChunk found under this object, so values assigned in
   /// the inspector do not survive.
   /// </summary>
   public GridChunk[] chunks;
   public GridObject gridObjectPrefab;
   public Transform gridOverlayPrefab;
   public Transform defaultGroundPt;
   public Game.SelectionContextStatic defaultSelectionContext;
   public bool ignorePositionalGridSorting = false;
   /// <summary>
   /// Stays null until Init or SetSelectionContext assigns one. While it is null, AllowTouch lets
   /// every entity be selected.
   /// </summary>
   private Game.SelectionContextStatic selectionContext = null;

   private bool gridTouchable = true;

   public delegate void GridTouchedDelegate();
   public event GridTouchedDelegate GridTouched;

   public delegate void GridObjectSelectedDelegate();
   public event GridObjectSelectedDelegate GridObjectSelected;

   /// <summary>
   /// Handlers are added for one placement at a time: LiftGameEntity adds MoveGridObject, and
   /// PurchaseNewEntity, PlaceFromStorage and MoveGridObject each remove themselves after running.
   /// Without a handler, a confirm or cancel only removes the overlay.
   /// </summary>
   public delegate void ObjectPlacementSubmissionDelegate(ObjectPlacementArgs args);
   public event ObjectPlacementSubmissionDelegate ObjectPlacementSubmission;

   public delegate void ObjectPlacementSuccessfulDelegate(Grid target, UIGameEntity entity, bool success);
   public event ObjectPlacementSuccessfulDelegate ObjectPlacementSuccessful;

   public delegate void UIGameEntityCreatedDelegate(UIGameEntity gameEntity);
   public event UIGameEntityCreatedDelegate UIGameEntityCreated;

   public delegate void DataSyncCompleteDelegate();
   public event DataSyncCompleteDelegate DataSyncComplete;

   public delegate void AllEntitiesLoadedDelegate();
   public event AllEntitiesLoadedDelegate AllEntitiesLoaded;
   public delegate void ObjectSelectionForwardingDelegate(GameObject gameObject);
   public event ObjectSelectionForwardingDelegate ObjectSelectionForwarding;

   /// <summary>
   /// Describes one confirm or cancel of a dragged entity. GridX and GridY are the rounded local
   /// position of the entity inside Chunk.
   /// </summary>
   public class ObjectPlacementArgs : EventArgs {
       public EntityStatic EntityStatic { get; set; }
       public bool Confirmed { get; set; }       
       public GridChunk Chunk { get; set; }
       public int GridX { get; set; } 
       public int GridY { get; set; } 
       public bool Flipped { get; set; }
       public UIGameEntity Ent { get; set; }
   }

   public delegate void GridObjectLiftedDelegate(UIGameEntity gameEntity);
   public event GridObjectLiftedDelegate GridObjectLifted;

   private UIGameEntity selectedEntity;
   private UIGameEntity previouslySelectedEntity;
   private UIEntityTouchable[] selectedTouchables = null;

   private BoxCollider[] colliders;

   /// <summary>
   /// The root GameObject of the entity being dragged, or null. Update, PlaceGameEntity, the
   /// overlay methods and OnDeselect all change behaviour when it is set, so it must be cleared
   /// when a placement ends.
   /// </summary>
   private GameObject movingEntity;
   /// <summary>
   /// One tinted tile per footprint cell, indexed [x, y] over the entity's flipped width and
   /// height. It is null whenever no overlay is shown.
   /// </summary>
   private SpriteRenderer[,] gridOverlay;

   private List<UIHatchery> hatcheries;
   private UICastle castle;
   private UIVault vault;
   private List<MonsterStatic> placableMonsters;

   /// <summary>
   /// Every placed entity, keyed by instance id. PlaceGameEntityAt adds to it, and LiftGameEntity
   /// and DestroyGameEntity remove from it. Each change is followed by refreshing the
   /// coin-collection lookup.
   /// </summary>
   private Dictionary<int, UIGameEntity> islandEntityMap;
   /// <summary>
   /// Keyed by static database id. It is filled only by UpdateCoinCollectionLookup and stays
   /// unchanged on the core and limbo islands.
   /// </summary>
   private Dictionary<int, WorldEntity> coinCollectionEntityLookup;
   /// <summary>
   /// Prefab per entity type with a count of live instances. CreateEntityFromDataAsync and
   /// SwapLoadingEntity add to it and increment the count, and OnDestroyEntity decrements it and
   /// drops the entry at zero.
   /// </summary>
   private Dictionary<Game.EntityStatic, PrefabCounter> cachedPrefabs = new Dictionary<Game.EntityStatic, PrefabCounter>();

   private GameObject gridOverlayRoot;

   /// <summary>
   /// At most one running load per chunk, so that LoadWorldEntitiesForGridChunk can stop the
   /// previous load before starting another.
   /// </summary>
   public Dictionary<GridChunk, System.Collections.IEnumerator> chunkCoroutines = new Dictionary<GridChunk, IEnumerator>();
   /// <summary>
   /// True once loading has begun for a chunk. SyncGridToData creates it and marks locked chunks
   /// true in advance, so that only unlocked chunks can hold back AllEntitiesLoaded.
   /// </summary>
   private Dictionary<GridChunk, bool> gridChunkLoadingStarted = null;
   /// <summary>
   /// Reference count for a shared prefab. It starts at 1 because it is created together with the
   /// first instance that uses it.
   /// </summary>
   private class PrefabCounter {
      public GameObject go;
      public int count;
      public PrefabCounter(GameObject o) {
         go = o;
         count = 1;
      }
   }
   public PrefabRef monsterPrefab;
   /// <summary>
   /// Static, so every Grid shares one loaded monster prefab. Start clears the three
   /// loading-placeholder caches but leaves this one, so it lasts across grids.
   /// </summary>
   private static GameObject monsterPrefabCache;
   private bool syncToGridComplete = false;

   public PrefabRef loadingMonsterPrefab;
   private static GameObject loadingMonsterPrefabCache;

   public PrefabRef loadingDecorationPrefab;
   private static GameObject loadingDecorationPrefabCache;

   public PrefabRef loadingStructurePrefab;
   private static GameObject loadingStructurePrefabCache;

   /// <summary>
   /// Static list shared by every Grid. Entities register here while their assets load, and
   /// HasAsyncLoads reports whether any are still pending.
   /// </summary>
   private static List<UIGameEntity> asyncLoads = new List<UIGameEntity>();
   private System.Collections.IEnumerator syncCoroutine;
   /// <summary>
   /// Instance ids placed during a sync whose intro scale has not finished yet. AllEntitiesLoaded
   /// is raised only once it is empty.
   /// </summary>
   private List<int> syncingInstanceIds;
   public bool GridEntitiesLoaded {
      get;
      private set;
   }
   public UIGameEntity SelectedEntity {
      get { return selectedEntity; }
      set { selectedEntity = value; }
   }
   public UIGameEntity PreviouslySelectedEntity {
      get { return previouslySelectedEntity; }
      set { previouslySelectedEntity = value; }
   }
   public GameObject MovingEntity {
      get { return movingEntity; }
   }
   public List<UIHatchery> Hatcheries {
      get { return hatcheries; }
   }
   public bool GridTouchable {
      get { return gridTouchable; }
      set { gridTouchable = value; }
   }
   public Dictionary<int, UIGameEntity> IslandEntityMap {
      get { return this.islandEntityMap; }
   }
   public bool SyncToGridComplete {
      get { return syncToGridComplete; }
   }
   public List<MonsterStatic> PlacableMonsters {
      get { return this.placableMonsters; }
   }
   public UIVault Vault {
      get { return vault; }
   }
   public UICastle Castle {
      get { return castle; }
   }
   public bool IsSyncComplete {
      // True before the first sync and after a sync finishes, because SyncGridToDataCoroutine
      // clears syncCoroutine only at its very end.
      get { return syncCoroutine == null;  }
   }
   /// <summary>
   /// Adds the entity only if the same reference is not already in the list. The loop's update
   /// clause sets the flag and stops the scan at the first match, so one entity never counts twice.
   /// </summary>
   public static void StartAsyncLoad(UIGameEntity o) {
      bool alreayLoading = false;
      for (int i = 0; !alreayLoading && i < asyncLoads.Count; alreayLoading |= asyncLoads[i] == o, i++);
      if (!alreayLoading) {
         asyncLoads.Add(o);
      }
   }
   /// <summary>
   /// Removes every occurrence of the entity. The index steps back after each RemoveAt so that the
   /// element shifted into that slot is checked too.
   /// </summary>
   public static void EndAsyncLoad(UIGameEntity o) {
      for (int i = 0; i < asyncLoads.Count; i++) {
         if (asyncLoads[i] == o) {
            asyncLoads.RemoveAt(i);
            i--;
         }
      }
   }

   /// <summary>
   /// Removes entries that compare equal to null before counting, so loads whose entity is gone no
   /// longer hold the flag up. Update uses this to block the mastery menu while loads run.
   /// </summary>
   public static bool HasAsyncLoads {
      get {
         for (int i = 0; i < asyncLoads.Count;i++) {
            if (asyncLoads[i] == null) {
               asyncLoads.RemoveAt(i);
               i--;
            }
         }
         return asyncLoads.Count > 0;
      }
   }
   /// <summary>
   /// Chunks are collected and given their owner before RebuildColliders runs, because the
   /// colliders are sized from each chunk's grid dimensions. ContextbarFunctions.Grid is taken only
   /// if no other grid holds it, and OnDisable releases it.
   /// </summary>
   private void Start() {
      loadingMonsterPrefabCache = null;
      loadingDecorationPrefabCache = null;
      loadingStructurePrefabCache = null;
      chunks = GetComponentsInChildren<GridChunk>();
      foreach (var gridChunk in chunks) {
         gridChunk.owner = this;
      }
      RebuildColliders();

      if (ContextbarFunctions.Grid == null) {
         ContextbarFunctions.Grid = this;
      }

      CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
      if (cameraScroller) {
         // Dragging or zooming the camera clears a plain selection. OnDeselect leaves it alone
         // while an entity is being moved.
         cameraScroller.CameraDragged += OnDeselect;
         cameraScroller.CameraZoomed += OnDeselect;
         cameraScroller.minZoom = this.minZoom;
         cameraScroller.maxZoom = this.maxZoom;
         cameraScroller.ZoomTo((this.maxZoom + this.minZoom) / 2);
      }
      
      this.placableMonsters = GatherPlacableMonster(); 
      UIManager.Instance.hud.GetComponent<HUDScript>().HudButtonPressed += Grid_HudButtonPressed;
   }

   /// <summary>
   /// Re-scans the child chunks and rebuilds their colliders so chunks added after Start become
   /// touchable. It also drops any moving entity reference and restores the default selection
   /// context.
   /// </summary>
   public void Init() {
      movingEntity = null;
      selectionContext = defaultSelectionContext;      
      this.chunks = this.GetComponentsInChildren<GridChunk>();
      foreach (var gridChunk in chunks) {
         gridChunk.owner = this;
      }
      RebuildColliders();
   }

   /// <summary>
   /// Only islands other than the core island and the player's limbo island get a fresh lookup. On
   /// those two, the previous lookup, or null, is kept as it is.
   /// </summary>
   void UpdateCoinCollectionLookup() {
      int currentId = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();
      if (currentId != Game.Shared.GameServerStateBase.coreIsland().getDatabaseID() && currentId != Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getLimboIsland().getDatabaseID()) {
         coinCollectionEntityLookup = Game.GameServerState.Instance.getEntityCoinCollectionLookup(GameStateManager.Instance.GetCurrentIsland().getDatabaseID());
      }
   }

   /// <summary>
   /// Returns null when there is no lookup or the static id is not in it, so callers on the core
   /// and limbo islands can get null.
   /// </summary>
   public WorldEntity GetEntityForCoinCollection(EntityStatic entityStatic) {
      if (coinCollectionEntityLookup == null || !coinCollectionEntityLookup.ContainsKey(entityStatic.getDatabaseID())) {
         return null;
      }
      return coinCollectionEntityLookup[entityStatic.getDatabaseID()];
   }

   void Grid_HudButtonPressed() {
      if (SelectedEntity != null) {
         DeselectEntity();
      }
   }

   /// <summary>
   /// Awake runs before Start and Init, so the entity map, hatchery list and overlay root exist
   /// before any placement or sync touches them.
   /// </summary>
   private void Awake() {
      hatcheries = new List<UIHatchery>();
      islandEntityMap = new Dictionary<int, UIGameEntity>();
      gridOverlayRoot = new GameObject("GridOverlayRoot");
   }

   private void OnDisable() {
      UnityEngine.Object.Destroy(gridOverlayRoot);
      ContextbarFunctions.Grid = null;
   }

   /// <summary>
   /// Uses the touch-down position of pointer 0. The cell outputs stay null and -1 when the tap
   /// lands on HUD or misses every open cell, and CreateEntityAtAsync treats those values as no
   /// target.
   /// </summary>
   void DoTouch(out GridChunk touchedGridChunk, out int touchedGridX, out int touchedGridY) {
      touchedGridChunk = null;
      touchedGridX = -1;
      touchedGridY = -1;

      Vector3 screenPos = InputManager.GetTouchDown(0);
      screenPos.z = float.PositiveInfinity; // always hit big box collider
      float gstub1, gstub2;
      ScreenPointToGrid(screenPos, out touchedGridChunk, out touchedGridX, out touchedGridY, out gstub1, out gstub2);
   }

   /// <summary>
   /// The hits are sorted farthest first, and every later match overwrites the outputs. The break
   /// only leaves the inner chunk loop, so the result is the nearest hit on an enabled chunk whose
   /// cell is not blocked. Cells come from truncating the local offset by the tile size: with
   /// tileWidth 1, a local x of 3.7 gives cell 3.
   /// </summary>
   public void CastRayToGrid(Ray ray, out GridChunk castedGridChunk, out int castedGridX, out int castedGridY, out float gx, out float gz) {
      castedGridChunk = null;
      castedGridX = -1;
      castedGridY = -1;
      gx = -1f;
      gz = -1f;

      RaycastHit[] hits = Physics.RaycastAll(ray);
      if (hits != null && hits.Length > 0) {
         Array.Sort<RaycastHit>(hits, delegate (RaycastHit x, RaycastHit y) {
            if (x.distance > y.distance) return -1;
            else return 1;
         });

         for (int i = 0; i < hits.Length; i++) {
            RaycastHit hit = hits[i];
            for (int g = 0; g < chunks.Length; g++) {
               GridChunk gridChunk = chunks[g];
               if (gridChunk.enabled && gridChunk.gameObject == hit.collider.gameObject) {
                  Vector3 local = hit.point - gridChunk.transform.position;
                  int x = (int)(local.x / tileWidth);
                  int z = (int)(local.z / tileHeight);
                  if (!gridChunk.blocked(x, z)) {
                     castedGridChunk = gridChunk;
                     castedGridX = x;
                     castedGridY = z;
                     gx = local.x;
                     gz = local.z;
                     break;
                  }
               }
            }
         }
      }
   }

   /// <summary>
   /// Unless castThroughHud is set, a ray from the UI camera that hits any HUD-layer collider
   /// within 1000 units ends the lookup with the -1 defaults. Taps on HUD elements therefore never
   /// reach the grid.
   /// </summary>
   public void ScreenPointToGrid (Vector3 pos, out GridChunk touchedGridChunk, out int touchedGridX, out int touchedGridY, out float gx, out float gz, bool castThroughHud = false) {
      touchedGridChunk = null;
      touchedGridX = -1;
      touchedGridY = -1;
      gx = -1f;
      gz = -1f;

      Ray hudRay = UICamera.mainCamera.ScreenPointToRay(pos);
      if (!castThroughHud) {
         RaycastHit hudHit;
         Physics.Raycast(hudRay, out hudHit, 1000f, 1 << LayerMask.NameToLayer("HUD"));
         if (hudHit.collider != null) {
            return;
         }
      }

      Ray ray = Camera.main.ScreenPointToRay(pos);
      CastRayToGrid(ray, out touchedGridChunk, out touchedGridX, out touchedGridY, out gx, out gz);
   }

   /// <summary>
   /// The selected entity is ticked and its touchables faded every frame, even while the grid is
   /// not touchable. Input is handled only when the grid is touchable and a UIManager exists.
   /// </summary>
   private void Update() {
      if (selectedEntity != null) {
         selectedEntity.Tick();
         for (int x = 0; x < selectedTouchables.Length; x++) {
            if (selectedTouchables[x] != null) {
               selectedTouchables[x].UpdateFade();
            }
         }
      }

      if (!GridTouchable || UIManager.Instance == null) {
         return;
      }

      // While dragging, a fresh touch that is not on HUD sends BeginDrag to whatever object is
      // under the finger. Objects without that method ignore the message.
      if (movingEntity != null) {         
         if (InputManager.IsNewTouchDown(0) && !UIManager.Instance.HUDElementTouched(InputManager.GetTouchDown(0))) {
            Vector2 touchPos = InputManager.GetTouchDown(0);
            GameObject touched = GameObjectSelection.SelectAt(touchPos, GameObjectSelection.SelectionType.ALL);
            if (touched) {
               touched.SendMessage("BeginDrag", SendMessageOptions.DontRequireReceiver);
            }
         }
      } else {
         // Single Touch
         if (InputManager.IsNewTouchUp(0) && !UIManager.Instance.HUDElementTouched(InputManager.GetTouchUp(0))) {
            float pressTime = 0f;
            Vector2 touchDown = Vector2.zero;
            Vector2 touchUp = Vector2.zero;
            InputManager.GetTouchUp(0, out pressTime, out touchDown, out touchUp);

            // Screen.dpi reports 0 when the density is unknown, so 160 is used instead. A tap may
            // then move up to 0.1 inch: 160 × 0.1 = 16 pixels, or 30 pixels at 300 dpi. Longer
            // movements count as camera drags and select nothing.
            float dpi = Screen.dpi;
            if (dpi < 1) {
               dpi = 160;
            }

            const float inchDist = 0.1f;
            float pxDist = dpi * inchDist;
            if ((touchDown - touchUp).magnitude < pxDist) {
               GameObject touched = GameObjectSelection.SelectAt(touchDown, GameObjectSelection.SelectionType.ALL);

               // A forwarding handler takes every tap, including taps on empty space, where it
               // receives null. Normal selection is then skipped completely.
               if (ObjectSelectionForwarding != null) {
                  ObjectSelectionForwarding(touched);                  
               } else if (touched != null) {
                  UIGameEntity gameEntityUI = touched.GetComponent<UIGameEntity>();
                  if (gameEntityUI == null) {
                     // Objects that are not entities themselves can relay to one through
                     // GameObjectSelectionRelay. A UIMap opens the mastery menu only once no asset
                     // loads are pending.
                     var gameEntitySelectionRelay = touched.GetComponent<GameObjectSelectionRelay>();
                     if (gameEntitySelectionRelay != null) {
                        gameEntityUI = gameEntitySelectionRelay.gameEntity;
                     } else {
                        var map = touched.GetComponent<UIMap>();
                        if (map != null && !Grid.HasAsyncLoads) {
                           UIManager.Instance.PushMenu("menu_mastery", UIManager.Instance.frontPopupRoot);
                        }
                     }
                  }

                  // A tap on anything that cannot be selected, including a null entity, clears the
                  // current selection.
                  if (!AttemptSelectEntity(gameEntityUI) && SelectedEntity != null) {
                     DeselectEntity();
                  }
               } else if (SelectedEntity != null) {
                  DeselectEntity();
               }
            }
         }
      }
   }

   /// <summary>
   /// ignoreChecks skips both CanSelect and the selection-context filter. GridObjectSelected is
   /// raised only when the target differs from the current selection. Because DeselectEntity has
   /// already cleared SelectedEntity while the grid is touchable, switching entities records null
   /// as the previous one, and reselecting the same entity records that entity.
   /// </summary>
   public bool AttemptSelectEntity(UIGameEntity se, bool ignoreChecks = false) {
      if (se) {
         if ((!ignoreChecks && se.CanSelect() && AllowTouch(se)) || ignoreChecks) {
            if (se != SelectedEntity) {
               if (SelectedEntity != null) {
                  DeselectEntity();
               }
               OnGridElementSelected();
            }
            PreviouslySelectedEntity = SelectedEntity;
            SelectedEntity = se;
            selectedTouchables = se.GetComponentsInChildren<UIEntityTouchable>();
            se.Select();
            return true;
         }
      }
      return false;
   }

   /// <summary>
   /// Replaces every BoxCollider on each chunk with one thin box that spans gridWidth by gridHeight
   /// cells. Its centre is offset by half its size, so the box runs from the chunk origin towards
   /// +x and +z, which is the frame CastRayToGrid measures hit points in.
   /// </summary>
   private void RebuildColliders() {
      colliders = new BoxCollider[chunks.Length];
      for (int i = 0; i < chunks.Length; i++) {
         GridChunk chunk = chunks[i];

         BoxCollider[] cs = chunk.GetComponents<BoxCollider>();
         foreach (var c in cs) {
            GameObject.Destroy(c);
         }

         BoxCollider collider = colliders[i] = chunk.gameObject.AddComponent<BoxCollider>();
         collider.size = new Vector3(this.tileWidth * chunk.gridWidth, 0.01f, this.tileHeight * chunk.gridHeight);
         collider.center = new Vector3(collider.size.x / 2, 0, collider.size.z / 2);
      }
   }

   /// <summary>
   /// Keeps its own reference because PlaceGameEntity clears movingEntity. If placement succeeds, a
   /// server move is built for the new cell and flip with the best offer, and it runs only when
   /// valid. If placement fails, the dragged object is destroyed.
   /// </summary>
   public void MoveGameEntity() {
      if (movingEntity == null) {
         return;
      }
      GameObject moveg = movingEntity;
      GridObject gridObj = PlaceGameEntity();
      if (gridObj != null) {
         // Checking to see if the entity can be placed at the position where it's dropped in
         GameEntityMove cmd = Game.GameServerState.Instance.entityMove(gridObj.UIGameEntity.InstanceItem, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), gridObj.GridChunk.chunkId, gridObj.GridX, gridObj.GridY, gridObj.UIGameEntity.LocalFlip);
         ServerCommand srvrCmd = cmd;
         Offer offer = Game.GameServerState.Instance.findBestOffer(srvrCmd, false);
         Game.GameServerState.Instance.applyOffer(srvrCmd, offer);
         if (Game.GameServerState.Instance.isValidCommand(srvrCmd, true)) {
            Game.GameServerState.Instance.commandExecute(srvrCmd);
         }
      } else {
         UnityEngine.Object.Destroy(moveg.gameObject);
      }
   }

   /// <summary>
   /// The target cell is the rounded local position under the parent chunk, so a local x of 3.6
   /// lands on cell 3.6 → 4. movingEntity is cleared before OnDeselect runs, so OnDeselect can now
   /// clear the selection, and selectedEntity is then cleared directly as well.
   /// </summary>
   public GridObject PlaceGameEntity() {
      if (movingEntity == null) {
         return null;
      }

      DestroyGridOverlay();

      GridObject result = PlaceGameEntityAt(movingEntity.transform.parent.GetComponent<GridChunk>(), 
         Mathf.RoundToInt(movingEntity.transform.localPosition.x), Mathf.RoundToInt(movingEntity.transform.localPosition.z), 
         movingEntity.GetComponent<UIGameEntity>());

      if (result != null) {
         WorldEntityStatic sItem = result.UIGameEntity.InstanceItem.getStaticData() as WorldEntityStatic;
         AudioManager.PlaySound(sItem.SoundOnPlace, AudioManager.SoundContext.ANY);
      }

      if (movingEntity != null) {
         movingEntity = null;
      }

      if (result != null) {
         result.UIGameEntity.OnEntityPlaced(false);
      }
      
      OnDeselect();
      selectedEntity = null; 

      return result;
   }  

   /// <summary>
   /// The footprint check uses the unflipped width and height. With gridWidth 10 and width 2, gx 8
   /// fits (8 + 2 = 10) and gx 9 is rejected (11 &gt; 10). The server placement check can be
   /// skipped for entities restored from saved data.
   /// </summary>
   public GridObject PlaceGameEntityAt(GridChunk chunk, int gx, int gy, UIGameEntity ge, bool ignoreValidPlacementCheck = false, bool fromLoadingEntity = false) {
      //validate parameters
      if (gx > chunk.gridWidth || gy > chunk.gridHeight) {
         return null;
      }
      if ((gx + ge.width > chunk.gridWidth) || (gy + ge.height > chunk.gridHeight)) {
         return null;
      }
      if (!ignoreValidPlacementCheck && !CanEntityBePlaced(ge, chunk, gx, gy)) {
         return null;
      }

      WorldEntity newEntity = null;
      // An entity without an instance item is a new purchase. The buy uses the offer stored on the
      // entity, or the best offer, and on success favourites are refreshed as a second command.
      // The stored offer is cleared whether or not the buy succeeds.
      if (ge.InstanceItem == null) {
         GameEntityBuy cmd = Game.GameServerState.Instance.entityBuy_v2(ge.EntityId, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), chunk.chunkId, gx, gy, ge.Flipped);
         if (ge.BuyEntityOffer != null) {
            Game.GameServerState.Instance.applyOffer(cmd, ge.BuyEntityOffer);
         } else {
            Offer offer = Game.GameServerState.Instance.findBestOffer(cmd, false);
            Game.GameServerState.Instance.applyOffer(cmd, offer);
         }
         ServerCommand.ValidationCode res = Game.GameServerState.Instance.commandValidate(cmd);
         if (res == ServerCommand.ValidationCode.SUCCESS) {
            newEntity = Game.GameServerState.Instance.specialExecute_v2(cmd);
            WorldEntityStatic itemport = (WorldEntityStatic)newEntity.getStaticData();
            Game.GameServerState.Instance.getPlayerOptions().SetEntityNew(itemport, false);
            GameEntityRefreshFavorite refreshFavorites = Game.GameServerState.Instance.refreshFavorites(0);
            Offer offerRefresh = Game.GameServerState.Instance.findBestOffer(refreshFavorites, false);
            Game.GameServerState.Instance.applyOffer(refreshFavorites, offerRefresh);
            ServerCommand.ValidationCode resRefresh = Game.GameServerState.Instance.commandValidate(refreshFavorites);
            if (resRefresh == ServerCommand.ValidationCode.SUCCESS) {
               Game.GameServerState.Instance.commandExecute(refreshFavorites);
            }
         }
         ge.BuyEntityOffer = null;
         if (newEntity == null) {
            return null;
         }
      } else {
         newEntity = ge.InstanceItem;
      }
      

      if (newEntity != null) {
         ge.InstanceItem = newEntity;
         // The GridObject sits at the raw cell coordinates in the chunk's local space before the
         // chunk records it.
         GridObject go = GameObject.Instantiate<GridObject>(gridObjectPrefab);
         go.Init(chunk, gx, gy, ge);
         go.gameObject.transform.parent = chunk.transform;
         go.transform.localPosition = new Vector3(gx, 0, gy);
         chunk.PlaceOnGrid(go);

         // Hatcheries are collected in a list, while only the most recently placed castle and
         // vault are kept.
         if (ge.Type == Game.Shared.EntityType.STRUCTURE && ge.GetComponent<UIHatchery>() != null) {
            hatcheries.Add(go.UIGameEntity.GetComponent<UIHatchery>());
         } else if (ge.Type == Game.Shared.EntityType.STRUCTURE && ge.GetComponent<UICastle>() != null) {
            castle = ge.GetComponent<UICastle>();
         } else if (ge.Type == Game.Shared.EntityType.STRUCTURE && ge.GetComponent<UIVault>() != null) {
            vault = ge.GetComponent<UIVault>();
         }
         // Adding an instance id that is already in the map throws. The catch logs it, and in that
         // case the coin lookup is not refreshed.
         try {
            islandEntityMap.Add(ge.InstanceId, ge);
            UpdateCoinCollectionLookup();
         } catch {
            Debug.LogErrorFormat("Duplicate instance ID: {0} - {1}", ge.InstanceId, ge.InstanceItem.getStaticData().name);
         }

         // Placements that replace a loading placeholder keep the current selection. Every
         // placement then offers the entity to SwapLoadingEntity, which acts only on placeholders.
         if (!fromLoadingEntity) {
            OnDeselect();
         }
         SwapLoadingEntity(ge);
         if (UIGameEntityCreated != null) {
            UIGameEntityCreated(ge);
         }
         return go;
      }

      OnDeselect();
      return null;
   }

   /// <summary>
   /// An entity that already had a server item goes back to the cell, chunk and flip stored on that
   /// item without any validity check. A new purchase with no item is destroyed instead, and the
   /// context bar is shown again.
   /// </summary>
   public void CancelPlaceGameEntity() {
      if (movingEntity == null) {
         return;
      }
      DestroyGridOverlay();

      WorldEntity ge = movingEntity.GetComponent<UIGameEntity>().InstanceItem;
      if (ge != null) {
         GridChunk targetChunk = null;
         foreach (GridChunk chunk in chunks) {
            if (chunk.chunkId == ge.getGridId()) {
               targetChunk = chunk;
               break;
            }
         }
         if (targetChunk != null) {            
            UIGameEntity uige = movingEntity.GetComponent<UIGameEntity>();
            PlaceGameEntityAt(targetChunk, ge.getX(), ge.getY(), uige, true);
            if (uige.LocalFlip != ge.getFlip()) {
               uige.FlipLocally();
            }
         }         
      } else {
         UnityEngine.Object.Destroy(movingEntity.gameObject);
         UIManager.Instance.hud.contextbar_.Show();
      }
      DeselectEntity();
      movingEntity = null;
   }

   /// <summary>
   /// Spawns one overlay tile per footprint cell under a root placed at the entity's local
   /// position. It then hides the HUD buttons until DestroyGridOverlay brings them back. The
   /// tinting in UpdateGridOverlay returns early unless movingEntity is already set, so callers set
   /// it first.
   /// </summary>
   private void CreateGridOverlay(UIGameEntity ge, GridChunk gc) {
      DestroyGridOverlay();
      gridOverlay = new SpriteRenderer[ge.flippedWidth, ge.flippedHeight];
      gridOverlayRoot.transform.parent = gc.transform;
      gridOverlayRoot.transform.localPosition = ge.transform.localPosition;
      for (int i = 0; i < ge.flippedHeight; i++) {
         for (int j = 0; j < ge.flippedWidth; j++) {
            Transform goInstance = UnityEngine.Object.Instantiate<Transform>(gridOverlayPrefab);
            goInstance.parent = gridOverlayRoot.transform;
            goInstance.localPosition = new Vector3(j, 0, i);
            gridOverlay[j,i] = goInstance.GetComponent<SpriteRenderer>();
         }
      }
      UpdateGridOverlay(gc, Mathf.RoundToInt(ge.transform.localPosition.x), Mathf.RoundToInt(ge.transform.localPosition.z));
      UIManager.Instance.hud.ToggleButtons(false);
   }

   /// <summary>
   /// Moves the overlay to the given cell and tints every tile green or red at half alpha,
   /// depending on the server placement check. The same result enables or disables the Confirm
   /// button. The overlay array must match the entity's current flipped footprint.
   /// </summary>
   public void UpdateGridOverlay(GridChunk gc, int gridX, int gridY) {
      if (!movingEntity) {
         return;
      }
      UIGameEntity ge = movingEntity.GetComponent<UIGameEntity>();
      gridOverlayRoot.transform.parent = gc.transform;
      gridOverlayRoot.transform.localPosition = new Vector3(gridX, 0, gridY);
      bool isValidLoc = CanEntityBePlaced(ge, gc, gridX, gridY);
      Color overlayColor = isValidLoc ? Color.green : Color.red;
      overlayColor.a = 0.5f;
      for (int i = 0; i < ge.flippedHeight; i++) {
         for (int j = 0; j < ge.flippedWidth; j++) {
            SpriteRenderer sRenderer = gridOverlay[j, i];
            sRenderer.color = overlayColor;
         }
      }
      UIManager.Instance.hud.contextbar_.SetButtonEnabled("ContextButton_Confirm", isValidLoc);
   }

   /// <summary>
   /// Asks GameServerState whether the entity's item could move to this chunk cell with its size
   /// and local flip. Only SUCCESS counts as placeable.
   /// </summary>
   private bool CanEntityBePlaced(UIGameEntity ge, GridChunk gc, int gridX, int gridY) {
      return (Game.GameServerState.Instance.canMoveItem(ge.InstanceItem, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), gc.chunkId, gridX, gridY, ge.width, ge.height, ge.getLocalFlip()) == ServerCommand.ValidationCode.SUCCESS);
   }

   /// <summary>
   /// The root is moved back under the grid before its tiles are destroyed, so it survives for the
   /// next overlay. DestroyImmediate removes the tiles within the same frame.
   /// </summary>
   private void DestroyGridOverlay() {
      if (gridOverlay == null) {
         return;
      }
      gridOverlayRoot.transform.parent = transform;
      for (int i = 0; i < gridOverlay.GetLength(0); i++) {
         for (int j = 0; j < gridOverlay.GetLength(1); j++) {
            UnityEngine.Object.DestroyImmediate(gridOverlay[i,j].gameObject);
         }
      }
      Array.Clear(gridOverlay, 0, gridOverlay.Length);
      gridOverlay = null;
      UIManager.Instance.hud.ToggleButtons(true);
   }

   /// <summary>
   /// Takes the entity off its chunk and makes it the moving entity before building the overlay,
   /// which the overlay update needs. It leaves the island map until it is placed again, and
   /// MoveGridObject is subscribed to handle the confirm or cancel.
   /// </summary>
   public void LiftGameEntity(UIGameEntity ge) {
      GridChunk gc = ge.GridObj.GridChunk;
      UIGameEntity removedge = ge.GridObj.GridChunk.RemoveFromGrid(ge);
      movingEntity = removedge.gameObject;
      removedge.Draggable = true;
      removedge.OnEntityLifted();

      CreateGridOverlay(removedge, gc);
      UIManager.Instance.hud.contextbar_.QueueContext(ge.gameObject, ge, ge.movingContext);

      if (islandEntityMap.ContainsKey(ge.InstanceId)) {
         islandEntityMap.Remove(ge.InstanceId);
         UpdateCoinCollectionLookup();
      }

      Camera.main.GetComponent<CameraScroller>().FocusOn(ge, Vector2.zero, 0.65f, 1f);

      if (GridObjectLifted != null) {
         GridObjectLifted(ge);
      }
     
      ObjectPlacementSubmission += MoveGridObject;
   }

   /// <summary>
   /// Steps the nested coroutine by hand, so creation runs inside the caller's coroutine. A tap
   /// that misses the grid reaches the callback as null.
   /// </summary>
   public IEnumerator CreateEntityAtTouchAsync(EntityStatic item, bool isMoving, bool useLoadingEntity, Action<UIGameEntity> cb) {
      GridChunk gc;
      int gridX, gridY;
      DoTouch(out gc, out gridX, out gridY);
      IEnumerator co = CreateEntityAtAsync(item, gc, gridX, gridY, isMoving, useLoadingEntity, cb);
      while (co.MoveNext()) {
         yield return co.Current;
      }
   }

   /// <summary>
   /// Called when an instance is destroyed. It lowers that type's prefab count and forgets the
   /// prefab when no instances remain.
   /// </summary>
   void OnDestroyEntity(EntityStatic entityStatic) {
      PrefabCounter pc = null;
      if (cachedPrefabs.TryGetValue(entityStatic, out pc)) {
         pc.count--;
         if (pc.count <= 0) {
            cachedPrefabs.Remove(entityStatic);
         }
      }
   }
   /// <summary>
   /// A cached prefab is reused and its count raised. Placeholders always load through their
   /// per-type static caches. Real structures and decorations load their own prefab, and monsters
   /// share one static prefab. Any other type leaves the prefab null, and the callback then
   /// receives null.
   /// </summary>
   private IEnumerator CreateEntityFromDataAsync(EntityStatic entityStatic, bool useLoadingEntity, Action<UIGameEntity> cb) {
      GameObject prefab = null;
      UIGameEntity ge = null;
      PrefabCounter pc = null;
      bool inCache = false;
      if ((inCache = cachedPrefabs.TryGetValue(entityStatic, out pc))) {
         pc.count++;
         prefab = pc.go;
      }

      if (prefab == null || useLoadingEntity) {
         switch (entityStatic.getType()) {
            case EntityType.STRUCTURE:
               if (useLoadingEntity) {
                  if (loadingStructurePrefabCache == null) {
                     WaitForObjLoadRequest<GameObject> req = new WaitForObjLoadRequest<GameObject>(loadingStructurePrefab);
                     yield return req;
                     loadingStructurePrefabCache = req.Result;
                  }
                  prefab = loadingStructurePrefabCache;
               } else {
                  StructureStatic structuredata = GameServerState.Instance.getStaticData().structure(entityStatic.getDatabaseID());
                  WaitForObjLoadRequest<GameObject> req = new WaitForObjLoadRequest<GameObject>(structuredata.InstancePrefab);
                  yield return req;
                  prefab = req.Result;
               }
               break;
            case EntityType.DECORATION:
               if (useLoadingEntity) {
                  if (loadingDecorationPrefabCache == null) {
                     WaitForObjLoadRequest<GameObject> req = new WaitForObjLoadRequest<GameObject>(loadingDecorationPrefab);
                     yield return req;
                     loadingDecorationPrefabCache = req.Result;
                  }
                  prefab = loadingDecorationPrefabCache;
               } else {
                  DecorationStatic decorationdata = GameServerState.Instance.getStaticData().decoration(entityStatic.getDatabaseID());
                  WaitForObjLoadRequest<GameObject> req = new WaitForObjLoadRequest<GameObject>(decorationdata.InstancePrefab);
                  yield return req;
                  prefab = req.Result;
               }
               break;
            case EntityType.MONSTER:
               if (useLoadingEntity) {
                  if (loadingMonsterPrefabCache == null) {
                     WaitForObjLoadRequest<GameObject> req = new WaitForObjLoadRequest<GameObject>(loadingMonsterPrefab);
                     yield return req;
                     loadingMonsterPrefabCache = req.Result;
                  }
                  prefab = loadingMonsterPrefabCache;
               } else {
                  if (monsterPrefabCache == null) {
                     WaitForObjLoadRequest<GameObject> req = new WaitForObjLoadRequest<GameObject>(monsterPrefab);
                     yield return req;
                     monsterPrefabCache = req.Result;
                  }
                  prefab = monsterPrefabCache;
               }
               break;
         }
      }

      if (prefab != null) {
         // Placeholder prefabs are never put in cachedPrefabs, so only real prefabs are counted
         // there.
         if (!useLoadingEntity && !cachedPrefabs.ContainsKey(entityStatic)) {
            cachedPrefabs.Add(entityStatic, new PrefabCounter(prefab));
         }

         GameObject instance = GameObject.Instantiate<GameObject>(prefab);
         // The placeholder component is set up for the entity type before the entity itself, and
         // only placeholders are made visible straight away.
         if (useLoadingEntity) {
            var le = instance.GetComponent<UILoadingEntity>();
            le.Init(entityStatic);            
         }
         instance.name = entityStatic.name;
         ge = instance.GetComponent<UIGameEntity>();
         ge.transform.localScale = Vector3.one;
         ge.Init(entityStatic);
         if (useLoadingEntity) {
            ge.Show();
         }
         ge.onDestroyEvent += OnDestroyEntity;
      }
      if (cb != null) {
         cb(ge);
      }
   }

   /// <summary>
   /// Requires a chunk and non-negative cell, so the -1 values for a missed tap send null to the
   /// callback. After creation it waits one frame, then optionally puts the entity into drag mode
   /// 0.1 above its normal height with an overlay and the moving context.
   /// </summary>
   public IEnumerator CreateEntityAtAsync(EntityStatic staticData, GridChunk gc, int gridX, int gridY, bool isMoving, bool useLoadingEntity, Action<UIGameEntity> cb) {
      if (gc != null && gridX >= 0 && gridY >= 0) {
         UIGameEntity gameEntity = null;
         IEnumerator co = CreateEntityFromDataAsync(staticData, useLoadingEntity, (x) => {
            gameEntity = x;
         });
         while (co.MoveNext()) {
            yield return co.Current;
         }

         gameEntity.Grid = gc.Owner;
         
         yield return null;

         if (isMoving) {
            selectedEntity = gameEntity;
            selectedTouchables = gameEntity.GetComponentsInChildren<UIEntityTouchable>();
            movingEntity = gameEntity.gameObject;
            movingEntity.transform.parent = gc.transform;
            movingEntity.transform.localPosition = new Vector3(gridX, gameEntity.GetLocalPosY() + 0.1f, gridY);
            gameEntity.Dragging = true;
            gameEntity.Draggable = true;            
            UIManager.Instance.hud.contextbar_.QueueContext(gameEntity.gameObject, gameEntity, gameEntity.movingContext);
            CreateGridOverlay(gameEntity, gc);
            UpdateGridOverlay(gc, gridX, gridY);
            gameEntity.BeginDrag();
            if (GridObjectLifted != null) {
               GridObjectLifted(gameEntity);
            }
         }
         if (cb != null) {
            cb(gameEntity);
         }
      } else if (cb != null) {
         cb(null);
      }
   }

   /// <summary>
   /// The selection is cleared before the sale. The reward list is read before the command executes
   /// and is shown as gained items. The list goes back to the pool afterwards, and the entity is
   /// destroyed only if the sale was valid.
   /// </summary>
   public void SellGameEntity(UIGameEntity ge) {
      if (ge == SelectedEntity) {
         DeselectEntity();
      }

      GameEntitySell cmd = Game.GameServerState.Instance.sellItem(ge.InstanceItem);
      if (ge.SellEntityOffer != null) {
         Game.GameServerState.Instance.applyOffer(cmd, ge.SellEntityOffer);
      } else {
         Offer offer = Game.GameServerState.Instance.findBestOffer(cmd, false);
         Game.GameServerState.Instance.applyOffer(cmd, offer);
      }
      if (Game.GameServerState.Instance.isValidCommand(cmd, true)) {         
         IList<InventoryEntity> items = Game.GameServerState.Instance.commandReward(cmd);
         Game.GameServerState.Instance.commandExecute(cmd);
         if (items != null) {
            UIManager.Instance.hud.ItemGained(ge.gameObject, items);
         }
         Game.GameServerState.ReturnInventoryEntityList(items);
         DestroyGameEntity(ge);
      }
   }

   /// <summary>
   /// Works like a sale but always uses the best storage offer and requires SUCCESS from
   /// commandValidate. The entity is destroyed only after the command runs.
   /// </summary>
   public void StoreGameEntity(UIGameEntity ge) {
      Debug.Log("Attempting to store: " + this.name);
      if (ge == SelectedEntity) {
         DeselectEntity();
      }

      GameEntityStorage cmd = Game.GameServerState.Instance.storeItem(ge.InstanceItem);
      Offer offer = Game.GameServerState.Instance.findBestOffer(cmd, false);
      Game.GameServerState.Instance.applyOffer(cmd, offer);
      ServerCommand.ValidationCode res = Game.GameServerState.Instance.commandValidate(cmd);
      if (res == ServerCommand.ValidationCode.SUCCESS) {        
         IList<InventoryEntity> items = Game.GameServerState.Instance.commandReward(cmd);
         Game.GameServerState.Instance.commandExecute(cmd);
         if (items != null) {
            UIManager.Instance.hud.ItemGained(ge.gameObject, items);
         }
         Game.GameServerState.ReturnInventoryEntityList(items);
         DestroyGameEntity(ge);
      }
   }

   /// <summary>
   /// Does nothing while the grid is not touchable, so a selection made under a locked grid stays
   /// until touch is enabled again.
   /// </summary>
   public void DeselectEntity() {
      if (SelectedEntity != null && GridTouchable) {
         SelectedEntity.Deselect();
         SelectedEntity = null;
      }
   }

   /// <summary>
   /// Unregisters the entity everywhere before it is destroyed: entity manager, chunk, open menu,
   /// hatchery list and island map. The coin lookup is refreshed last. Removing an id that is not
   /// in the map does nothing.
   /// </summary>
   public void DestroyGameEntity(UIGameEntity gameEntity) {
      UIEntityManager.Instance.Remove(gameEntity);

      if (gameEntity.GridObj != null) {
         gameEntity.GridObj.GridChunk.RemoveFromGrid(gameEntity);
      }

      if (gameEntity.ActiveMenu != null) {
         UIManager.Instance.PopSpecificMenu(gameEntity.ActiveMenu.gameObject);
      }

      if (gameEntity.Type == EntityType.STRUCTURE) {
         if (gameEntity.GetComponent<UIStructure>().StructType == UIStructure.StructureType.Hatchery) {
            hatcheries.Remove(gameEntity.GetComponent<UIHatchery>());
         }
      } 

      gameEntity.CleanUp();
      
      islandEntityMap.Remove(gameEntity.InstanceId);
      UnityEngine.Object.Destroy(gameEntity.gameObject);

      UpdateCoinCollectionLookup();
   }

   /// <summary>
   /// The field keeps pointing at the destroyed object. Unity's null comparison treats it as null
   /// once destruction completes at the end of the frame.
   /// </summary>
   public void DestroyMovingEntity() {
      if (movingEntity == null) {
         return;
      }
      UnityEngine.Object.Destroy(movingEntity);
   }


   /// <summary>
   /// Builds a new list on each call, concatenating the chunks' monsters in chunk order.
   /// </summary>
   public List<UIMonster> GridMonsters() {
      List<UIMonster> monsters = new List<UIMonster>();
      foreach (GridChunk chunk in chunks) {
         monsters.AddRange(chunk.GridMonsters);
      }
      return monsters;
   }

   public List<UIStructure> GridStructures() {
      List<UIStructure> structures = new List<UIStructure>();
      foreach (GridChunk chunk in chunks) {
         structures.AddRange(chunk.GridStructures);
      }
      return structures;
   }

   /// <summary>
   /// A sync that is still running is stopped before a new one starts. Locked chunks are marked as
   /// begun in advance, because they are never loaded and must not hold back AllEntitiesLoaded.
   /// </summary>
   public void SyncGridToData() {
      if (!syncToGridComplete && syncCoroutine != null) {
         Debug.LogWarning("*** Cancelled previous SyncGridToData ***");
         StopCoroutine (syncCoroutine);
         syncToGridComplete = true;
      }

      this.gridChunkLoadingStarted = new Dictionary<GridChunk, bool>();
      foreach (GridChunk chunk in chunks) {
         gridChunkLoadingStarted[chunk] = !Game.GameServerState.Instance.IsGridUnlocked(GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), chunk.chunkId);
      }

      StartCoroutine(syncCoroutine = SyncGridToDataCoroutine());
   }

   /// <summary>
   /// StartCoroutine runs this up to its first yield straight away, so the completion flag is
   /// cleared again at once. Clearing the chunks and destroying every mapped entity happen on the
   /// next frame.
   /// </summary>
   private IEnumerator SyncGridToDataCoroutine() {
      syncToGridComplete = false;
      syncingInstanceIds = new List<int>();
      yield return null;

      foreach (GridChunk gc in chunks) {
         gc.ClearGrid();
      }

      List<UIGameEntity> activeEntities = new List<UIGameEntity>();
      // The values are copied first because DestroyGameEntity removes entries from the map during
      // the loop.
      activeEntities.AddRange(this.islandEntityMap.Values);
      foreach (UIGameEntity ge in activeEntities) {
         DestroyGameEntity(ge);
      }

      hatcheries.Clear();

      Debug.Log("Loading Entities for island=" + GameStateManager.Instance.GetCurrentIsland().getDatabaseID());

      Dictionary<GridChunk, List<WorldEntity>> entityGridMappings = new Dictionary<GridChunk, List<WorldEntity>>();
      Dictionary<int, GridChunk> gridChunkLookup = new Dictionary<int, GridChunk>();
      for (int i = 0; i < chunks.Length; i++) {
         if (!entityGridMappings.ContainsKey(chunks[i])) {
            entityGridMappings[chunks[i]] = new List<WorldEntity>();
            gridChunkLookup[chunks[i].chunkId] = chunks[i];
         }
      }

      // Entities are sorted into per-chunk lists, yielding whenever 16 ms pass, which is about one
      // frame at 60 fps. Entities whose grid id matches no chunk are dropped.
      DateTime startTime = DateTime.Now;
      IEnumerable<WorldEntity> entities = Game.GameServerState.Instance.getCurrentIslandItems();
      foreach (WorldEntity we in entities) {
         GridChunk gc = null;
         if (gridChunkLookup.TryGetValue(we.getGridId(), out gc)) {
            List<WorldEntity> entitiesForGridChunk = null;
            if (entityGridMappings.TryGetValue(gc, out entitiesForGridChunk)) {
               entitiesForGridChunk.Add(we);
            }

         }
         if ((DateTime.Now - startTime).TotalMilliseconds >= 16) {
            yield return null;
            startTime = DateTime.Now;
         }
      }

      List<GridChunk> gridChunks = new List<GridChunk>(entityGridMappings.Keys);
      // Unlocked chunks load one after another inside this coroutine. Unused assets are then
      // unloaded and memory collected before completion is reported.
      for (int i = 0; i < gridChunks.Count; i++) {
         if (Game.GameServerState.Instance.IsGridUnlocked(GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), gridChunks[i].chunkId)) {
            IEnumerator co = LoadWorldEntitesToGridChunk(gridChunks[i], entityGridMappings[gridChunks[i]]);
            while (co.MoveNext()) {
               yield return co.Current;
            }
         }
      }

      yield return Resources.UnloadUnusedAssets();
      GC.Collect();
      syncToGridComplete = true;
      syncCoroutine = null;

      if (DataSyncComplete != null) {
         DataSyncComplete();
      }
   }

   /// <summary>
   /// Stops any earlier load for this chunk and removes its current entities before reloading it
   /// from server data. If the chunk has no entities, no load starts.
   /// </summary>
   public void LoadWorldEntitiesForGridChunk(GridChunk chunk) {
      IEnumerator oldCoroutine = null;
      if (chunkCoroutines.TryGetValue(chunk, out oldCoroutine)) {
         StopCoroutine(oldCoroutine);
         chunkCoroutines.Remove(chunk);
      }

      List<UIGameEntity> currentEntities = new List<UIGameEntity>();
      currentEntities.AddRange(islandEntityMap.Values);
      foreach (var ent in currentEntities) {
         if (ent.GridObj.GridChunk == chunk) {
            DestroyGameEntity(ent);
         }
      }      
      List<WorldEntity> worldEntities = new List<WorldEntity>();
      IEnumerable<WorldEntity> entities = Game.GameServerState.Instance.getCurrentIslandItems();
      foreach (WorldEntity we in entities) {
         if (we.getGridId() == chunk.chunkId) {
            worldEntities.Add(we);
         }
      }
      if (worldEntities.Count > 0) {
         IEnumerator co = LoadWorldEntitesToGridChunk(chunk, worldEntities);
         chunkCoroutines[chunk] = co;
         this.StartCoroutine(co);
      }      
   }

   /// <summary>
   /// Marks the chunk as begun. If it is empty and every chunk has begun with nothing pending,
   /// AllEntitiesLoaded fires at once, because no intro-scale callback will arrive. Otherwise the
   /// event waits for SyncingGameEntity_OnIntroScaleComplete.
   /// </summary>
   IEnumerator LoadWorldEntitesToGridChunk(GridChunk gridChunk, List<WorldEntity> worldEntities) {
      gridChunk.ClearGrid();
      bool allBegun = true;
      gridChunkLoadingStarted[gridChunk] = true;
      foreach (GridChunk chunk in gridChunkLoadingStarted.Keys) {
         if (!gridChunkLoadingStarted[chunk]) {
            allBegun = false;
         }
      }
      if (worldEntities.Count == 0 && AllEntitiesLoaded != null && allBegun && syncingInstanceIds.Count == 0) {
         AllEntitiesLoaded();
         GridEntitiesLoaded = true;
      }
      for (int i = 0; i < worldEntities.Count; i++) {
         WorldEntity entity = worldEntities[i];
         GridChunk chunk = null;
         foreach (GridChunk gc in chunks) {
            if (gc.chunkId == entity.getGridId()) {
               chunk = gc;
               break;
            }
         }
         if (chunk != null) {
            UIGameEntity gameEntity = null;
            // The instance item is set before placement so PlaceGameEntityAt takes the
            // existing-item branch and buys nothing. The id is recorded so completion can wait for
            // this entity's intro scale.
            IEnumerator co = CreateEntityFromDataAsync(entity.getStaticData(), false, (x) => {
               gameEntity = x;
            });
            while (co.MoveNext()) {
               yield return co.Current;
            }
            syncingInstanceIds.Add(entity.getInstanceId());
            gameEntity.InstanceItem = entity;
            gameEntity.OnIntroScaleComplete += SyncingGameEntity_OnIntroScaleComplete;

            PlaceGameEntityAt(chunk, entity.getX(), entity.getY(), gameEntity, true);
         } 
      }      
   }

   /// <summary>
   /// Called once per synced entity. When the last pending id clears, the entity's own chunk counts
   /// as begun, and AllEntitiesLoaded fires only if every other chunk has begun as well.
   /// </summary>
   private void SyncingGameEntity_OnIntroScaleComplete(UIGameEntity entity) {
      entity.OnIntroScaleComplete -= SyncingGameEntity_OnIntroScaleComplete;
      int instanceId = entity.InstanceItem.getInstanceId();
      if (syncingInstanceIds.Contains(instanceId)) {
         syncingInstanceIds.Remove(instanceId);
      }

      if (syncingInstanceIds.Count == 0 && AllEntitiesLoaded != null) {
         
         bool allBegun = true;
         foreach (GridChunk chunk in this.gridChunkLoadingStarted.Keys) {
            if (!this.gridChunkLoadingStarted[chunk] && chunk != entity.GridObj.GridChunk) {
               allBegun = false;
            }
         }
         if (allBegun) {
            AllEntitiesLoaded();
            GridEntitiesLoaded = true;
         }
      }
   }

   public void OnGridElementSelected() {
      if (this.GridObjectSelected != null) {
         this.GridObjectSelected();      
      }
   }

   /// <summary>
   /// Leaves the selection alone while an entity is being moved or while taps are being forwarded.
   /// </summary>
   void OnDeselect() {
      if (selectedEntity != null && movingEntity == null && ObjectSelectionForwarding == null) {
         DeselectEntity();
      }
   }

   /// <summary>
   /// Acts only on loading placeholders. Once the real prefab arrives, the chunk cell and server
   /// item are read from the placeholder before it is destroyed. Destroying it first frees its
   /// instance id in the map, so the real entity can be placed there without a duplicate-id error.
   /// </summary>
   public void SwapLoadingEntity(UIGameEntity ent) {
      UILoadingEntity entity = null;
      if (ent is UILoadingEntity) {
         entity = ent as UILoadingEntity;
      }
      if (entity != null) {
         entity.Load(ent.EntityStatic, (x) => {
            if (entity == null) {
               return;
            }
            GameObject prefab = x;
            if (!cachedPrefabs.ContainsKey(ent.EntityStatic)) {
               cachedPrefabs.Add(ent.EntityStatic, new PrefabCounter(prefab));
            }

            GameObject instance = GameObject.Instantiate<GameObject>(prefab);
            instance.name = ent.EntityStatic.name;
            UIGameEntity actual = instance.GetComponent<UIGameEntity>();
            actual.transform.localScale = Vector3.one;
            actual.Init(ent.EntityStatic);
            actual.onDestroyEvent += OnDestroyEntity;
            GridChunk gc = entity.GridObj.GridChunk;
            Vector2 pos = new Vector2(entity.GridObj.GridX, entity.GridObj.GridY);

            var instanceItem = entity.InstanceItem;

            DestroyGameEntity(entity);
            
            actual.InstanceItem = instanceItem;
            PlaceGameEntityAt(gc, (int)pos.x, (int)pos.y, actual, true, true);
         });
      }
   }

   /// <summary>
   /// The offer found here is stored on the entity so the later purchase inside PlaceGameEntityAt
   /// uses the same one. INVALID_LOCATION is not reported here: it takes the placing path, where
   /// the location check decides. Other failures show messages keyed like
   /// ERROR_INSUFFICIENT_CURRENCY, and the placement is cancelled.
   /// </summary>
   public void PurchaseNewEntity(ObjectPlacementArgs args) {
      GameEntityBuy cmd = Game.GameServerState.Instance.entityBuy_v2(args.EntityStatic.getDatabaseID(), GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), args.Chunk.chunkId, args.GridX, args.GridY, args.Flipped);
      if (args.Ent.BuyEntityOffer != null) {
         Game.GameServerState.Instance.applyOffer(cmd, args.Ent.BuyEntityOffer);
      } else {
         Offer offer = Game.GameServerState.Instance.findBestOffer(cmd, false);
         Game.GameServerState.Instance.applyOffer(cmd, offer);
         args.Ent.BuyEntityOffer = offer;
      }
      ServerCommand.ValidationCode res = Game.GameServerState.Instance.commandValidate(cmd);
      if (args.Confirmed) {
         if (res != ServerCommand.ValidationCode.SUCCESS && res != ServerCommand.ValidationCode.INVALID_LOCATION) {
            if (res == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY) {
               UIManager.Instance.DisplayBuyCurrency("ERROR_" + res, cmd);
            } else if (res == ServerCommand.ValidationCode.INSUFFICIENT_BEDS) {
               if (this.castle != null && (this.castle.InstanceItem as Game.Structure).getLevel() == (this.castle.EntityStatic as Game.StructureStatic).maxLevel) {
                  UIManager.Instance.DisplayNotification("ERROR_NO_BEDS_CASTLE_MAX_LEVEL");
               } else {
                  UIManager.Instance.PushMenu("menu_insufficient_beds", UIManager.Instance.frontPopupRoot);
                  var menu = UIManager.Instance.TopMenu().GetComponent<InsufficientBedsMenuScript>();
                  menu.Init();
               }
            } else {
               UIManager.Instance.DisplayNotification("ERROR_" + res.ToString());
            }
            AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
            CancelPlaceGameEntity();
         } else {
            List<InventoryEntity> items = Game.GameServerState.Instance.commandCost(cmd);
            PlaceGameEntity();
            AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundPurchase, AudioManager.SoundContext.ANY);
            UIManager.Instance.hud.ItemRemoved(items);
            UIManager.Instance.hud.GetComponent<HUDScript>().TweenXp();
         }
      } else {
         CancelPlaceGameEntity();
      }

      ObjectPlacementSubmission -= PurchaseNewEntity;
   }
   /// <summary>
   /// The restore runs on the server before the entity is placed, and listeners learn whether it
   /// succeeded. A failed or cancelled restore destroys the dragged copy instead of putting
   /// anything back.
   /// </summary>
   public void PlaceFromStorage(ObjectPlacementArgs args) {
      bool placedNewly = false;
      if (args.Confirmed) {
         GameEntityRestore cmd = Game.GameServerState.Instance.entityRestore(args.Ent.InstanceItem, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), args.Chunk.chunkId, args.GridX, args.GridY, args.Flipped);
         Game.GameServerState.Instance.applyOffer(cmd, Game.GameServerState.Instance.findBestOffer(cmd, false));
         ServerCommand.ValidationCode res = Game.GameServerState.Instance.commandValidate(cmd);
         if (res == ServerCommand.ValidationCode.SUCCESS) {
            Game.GameServerState.Instance.commandExecute(cmd);
            PlaceGameEntity();
            placedNewly = true;
         } else {
            UIManager.Instance.DisplayNotification("ERROR_" + res.ToString());
            CancelPlaceFromStorage();
         }
      } else {
         CancelPlaceFromStorage();
      }

      ObjectPlacementSubmission -= PlaceFromStorage;
      if (ObjectPlacementSuccessful != null) {
         ObjectPlacementSuccessful(this, args.Ent, placedNewly);
      }
   }

   /// <summary>
   /// A confirm moves the entity only if the target cell passes the placement check. Otherwise it
   /// returns to its original cell. OnEntityPlaced receives true when the submission was a cancel.
   /// </summary>
   public void MoveGridObject(ObjectPlacementArgs args) {
      if (args.Confirmed && CanEntityBePlaced(args.Ent, args.Chunk, args.GridX, args.GridY)) {
         MoveGameEntity();
      } else {
         CancelPlaceGameEntity();
      }
      args.Ent.OnEntityPlaced(!args.Confirmed);
      args.Ent.Deselect();
      

      ObjectPlacementSubmission -= MoveGridObject;
   }

   /// <summary>
   /// Unlike CancelPlaceGameEntity, this never returns the entity to a cell. The dragged object is
   /// always destroyed.
   /// </summary>
   private void CancelPlaceFromStorage() {
      if (movingEntity == null) {
         return;
      }

      DestroyGridOverlay();

      UnityEngine.Object.Destroy(movingEntity.gameObject);
      UIManager.Instance.hud.contextbar_.Show();

      DeselectEntity();
      movingEntity = null;
   }

   /// <summary>
   /// Builds the arguments from the dragged entity's parent chunk and rounded local position, then
   /// passes them to the subscribed handler with Confirmed set.
   /// </summary>
   public void ConfirmPlaceObject() {
      if (movingEntity != null) {
         ObjectPlacementArgs args = new ObjectPlacementArgs();
         args.Confirmed = true;
         args.Ent = movingEntity.GetComponent<UIGameEntity>();
         args.EntityStatic = movingEntity.GetComponent<UIGameEntity>().EntityStatic;
         args.Chunk = movingEntity.transform.parent.GetComponent<GridChunk>();
         args.GridX = Mathf.RoundToInt(movingEntity.transform.localPosition.x);
         args.GridY = Mathf.RoundToInt(movingEntity.transform.localPosition.z);
         args.Flipped = args.Ent.Flipped;
         SendObjectPlacementSubmission(args);
      }
   }

   /// <summary>
   /// Same arguments as a confirm, but with Confirmed false, so the subscribed handler cancels.
   /// </summary>
   public void CancelPlaceObject() {
      if (movingEntity != null) {
         ObjectPlacementArgs args = new ObjectPlacementArgs();
         args.Confirmed = false;
         args.Ent = movingEntity.GetComponent<UIGameEntity>();
         args.EntityStatic = movingEntity.GetComponent<UIGameEntity>().EntityStatic;
         args.Chunk = movingEntity.transform.parent.GetComponent<GridChunk>();
         args.GridX = Mathf.RoundToInt(movingEntity.transform.localPosition.x);
         args.GridY = Mathf.RoundToInt(movingEntity.transform.localPosition.z);
         args.Flipped = args.Ent.Flipped;
         SendObjectPlacementSubmission(args);
      }
   }

   /// <summary>
   /// The overlay is rebuilt after the flip because its tile array is sized to the flipped
   /// footprint.
   /// </summary>
   public void FlipMovingObject() {
      if (movingEntity != null) {
         UIGameEntity ent = movingEntity.GetComponent<UIGameEntity>();
         ent.FlipLocally();
         CreateGridOverlay(ent, ent.transform.parent.GetComponent<GridChunk>());
      }
   }

   /// <summary>
   /// The overlay is removed and the HUD buttons restored before any handler runs.
   /// </summary>
   private void SendObjectPlacementSubmission(ObjectPlacementArgs args) {
      DestroyGridOverlay();
      if (ObjectPlacementSubmission != null) {
         ObjectPlacementSubmission(args);
      }
   }

   /// <summary>
   /// Linear search by chunk id. Returns null if no chunk matches.
   /// </summary>
   public GridChunk GridChunk(int gridChunkId) {
      for (int i = 0; i < chunks.Length; i++) {
         if (chunks[i].chunkId == gridChunkId) {
            return chunks[i];
         }
      }
      return null;
   }

   /// <summary>
   /// A monster is added once for each island entry of its container that matches the current
   /// island.
   /// </summary>
   private List<MonsterStatic> GatherPlacableMonster() {
      List<MonsterStatic> monsters = new List<MonsterStatic>();

      int currentIslandId = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();
      //this only iterates thourgh monsters. no other entities.
      List<EntityStatic> Entities = Game.GameServerState.Instance.getStaticData().itemsOfType(Game.Shared.EntityType.MONSTER);
      for (int i = 0; i < Entities.Count; i++) {
         var DataContainer = Game.GameServerState.Instance.getStaticData().monsterContainer(Entities[i].getDatabaseID());
         foreach (MonsterDataContainer.IslandEntry entry in DataContainer.IslandData) {
            if (entry.island.Id == currentIslandId) {
               monsters.Add(Entities[i] as MonsterStatic);
            }
         }
      }
      return monsters;
   }

   /// <summary>
   /// A null context falls back to the default from the inspector.
   /// </summary>
   public void SetSelectionContext(Game.SelectionContextStatic context) {
      if (context == null) {
         context = defaultSelectionContext;
      }
      this.selectionContext = context;
   }

   
   /// <summary>
   /// Unlike StoreGameEntity, this validates before clearing the selection, and it shows no gained
   /// items.
   /// </summary>
   public void StoreEntity(UIGameEntity entity) {
      GameEntityStorage cmd = Game.GameServerState.Instance.storeItem(entity.InstanceItem);
      Game.GameServerState.Instance.applyOffer(cmd, Game.GameServerState.Instance.findBestOffer(cmd, false));
      ServerCommand.ValidationCode res = Game.GameServerState.Instance.commandValidate(cmd);
      if (res == ServerCommand.ValidationCode.SUCCESS) {
         // The stored entity leaves the selection first, so the context bar shows its default.
         if (entity == SelectedEntity) {
            DeselectEntity();
         }
         Game.GameServerState.Instance.commandExecute(cmd);
         DestroyGameEntity(entity);
      }
   }

   /// <summary>
   /// The first non-empty rule decides: block all, then type whitelist, type blacklist, entity
   /// whitelist, entity blacklist. Type rules compare exact runtime types, so subclasses do not
   /// match. Entity rules compare EntityStatic with ==. With every list empty, the touch is
   /// allowed.
   /// </summary>
   public bool AllowTouch(UIGameEntity entity) {
      if (selectionContext == null) {
         return true; //touch is allowed if no seletion context is currently assigned
      }
      if (selectionContext.BlackListAll) {
         return false;
      }
      if (selectionContext.WhiteList.Count > 0) {
         foreach (UIGameEntity e in selectionContext.WhiteList) {
            if (entity.GetType() == e.GetType()) {
               return true;
            }
         }
         return false;
      }
      if (selectionContext.BlackList.Count > 0) {
         foreach (UIGameEntity e in selectionContext.BlackList) {
            if (entity.GetType() == e.GetType()) {
               return false;
            }
         }
         return true;
      }
      if (selectionContext.WhiteListEntity.Count > 0) {
         foreach (EntityStatic es in selectionContext.WhiteListEntity) {
            if (entity.EntityStatic == es) {
               return true;
            }
         }
         return false;
      }
      if (selectionContext.BlackListEntity.Count > 0) {
         foreach (EntityStatic es in selectionContext.BlackListEntity) {
            if (entity.EntityStatic == es) {
               return false;
            }
         }
         return true;
      }
      return true;
   }
}
