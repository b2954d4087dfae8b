using System;
using System.Collections.Generic;

using UnityEngine;
using UnityCommon.Anim2D;
using UnityCommon.Singleton;
using DLC;

/// <summary>
/// Info panel for one shop or storage entity: shows its animation or icon, its price or stored
/// quantity, its description, and can spawn it on the grid for placement.
/// </summary>
public class BladeInfoScreenScript : MonoBehaviour {
    
    TweenPosition positionTween;
    TweenAlpha alphaTween;
    
    public UILabel entityName;
    public UILabel entityDesc;
    public UILabel entityCost;
    
    public UI2DSprite entitySprite;
    public UI2DSprite currencySprite;
    public UI2DSprite eggSprite;
    
    public GameObject buyButton;
    
    public UIButton closeButton;
    
    public AnimRenderer2D entityAnim;
    public UIWidget entityAnimBounds;
    
    public Game.EntityStatic selectedEntityStatic;
    
    private Coroutine loadingAnimation;

    MonsterDataIslandRefList MonsterIslandRefList = new MonsterDataIslandRefList();
    
    /// <summary>
    /// Sets the TweenPosition component initially
    /// </summary>
    void Awake() {
        positionTween = GetComponent<TweenPosition>();
        alphaTween = GetComponent<TweenAlpha>();
        
        ScaleToScreen();
    }
    
    /// <summary>
    /// Scales itself to the screen by the difference in width between itself and its parent's widget
    /// </summary>
    protected void ScaleToScreen() {
        int parentWidth = transform.parent.GetComponent<UIWidget>().width;
        // The 135 is added to this widget's own width before comparing it with the parent, so the
        // panel shrinks before it would touch the parent's edge.
        int contextBarWidth = GetComponent<UIWidget>().width + 135;
        int difference = parentWidth - contextBarWidth;
        float scaleAmount = (float)difference / (float)parentWidth;
        // The clamp only ever shrinks, never enlarges. For example, with a parent of 1000 and a
        // widget of 1000, (1000 - 1135) / 1000 = -0.135 gives a scale of 0.865, and -0.3 caps the
        // scale at 0.7.
        scaleAmount = Mathf.Clamp(scaleAmount, -0.3f, 0f);
        transform.localScale = new Vector3(1f + scaleAmount, 1f + scaleAmount, 1f + scaleAmount);
    }
    /// <summary>
    /// Corouitine for loading monsters.
    /// </summary>
    System.Collections.IEnumerator LoadMonsterDisplayAnim(Game.EntityStatic entityStatic)
    {
	    //Another hard cast, but at least when found will always be forward.
	    MonsterIslandRefList.Unload();
	    // Only monsters have per-island animation data. For other types the coroutine just clears
	    // the loaded references and the handle.
	    if (entityStatic is Game.MonsterStatic)
	    {
		    MonsterDataContainer MonsterData = Game.GameServerState.Instance.getStaticData().monsterContainer(entityStatic.getDatabaseID());
            IslandDataContainer currentIsland = GameStateManager.Instance.GetCurrentIsland();
		    foreach (MonsterDataContainer.IslandEntry ie in MonsterData.IslandData)
		    {
			    IslandDataContainer islandcontainer =
				    Game.GameServerState.Instance.getStaticData().islandContainer(ie.island.Id);
                // The animation is taken from the island currently shown, so the same monster can
                // look different on another island.
                if (islandcontainer == currentIsland)
			    {
				    MonsterDataIsland mdi = null;

				    WaitForObjLoadRequest<MonsterDataIsland> r = new WaitForObjLoadRequest<MonsterDataIsland>(ie.data.IslandMonsterData);
					yield return r;

					// The loaded asset reference is kept so that the next load or OnDestroy can
					// unload it.
					MonsterIslandRefList.Add(ie.data.IslandMonsterData);
					mdi = r.Result;

					SetAnimData(mdi.DefaultAnimation);
				    break;
			    }
		    }
	    }

        // Clearing the handle tells Init that no load is running, so it will not try to stop a
        // finished coroutine.
        loadingAnimation = null;
    }

	protected void OnDestroy() {
		MonsterIslandRefList.Unload();
	}

    /// <summary>
    /// Sets the new anim data for the renderer.
    /// Also handles scaling to the appropriate size.
    /// </summary>
    protected void SetAnimData(AnimData2D animData)
    {
	    // A copy is made so that setting Looping does not change the shared asset.
	    AnimData2D data = Instantiate(animData);
	    data.Looping = true;
	    entityAnim.SetAnimData(data);
        
	    MeshFilter filter = entityAnim.GetComponent<MeshFilter>();
	    entityAnim.transform.localRotation = Quaternion.identity;

	    Vector2 convpt = new Vector2(filter.mesh.bounds.min.x, filter.mesh.bounds.min.y);
	    Vector2 convpt2 = new Vector2(filter.mesh.bounds.max.x, filter.mesh.bounds.max.y);

	    Vector2 screenPt = entityAnimBounds.localSize;

	    Vector2 tmpV2 = new Vector2(filter.mesh.bounds.max.x - filter.mesh.bounds.min.x,
		    filter.mesh.bounds.max.y - filter.mesh.bounds.min.y);

	    Vector2 diff = new Vector2(entityAnimBounds.localSize.x / tmpV2.x, entityAnimBounds.localSize.y / tmpV2.y);

	    // The smaller of the two ratios keeps the whole mesh inside the bounds widget on both
	    // axes. For example, bounds of 200x100 and a mesh of 4x1 give ratios of 50 and 100, so the
	    // scale is 50.
	    float adjustScale = diff.x < diff.y ? diff.x : diff.y;

	    entityAnim.transform.localScale = new Vector3(adjustScale, adjustScale, 1);

	    float temp = filter.mesh.bounds.center.y * entityAnimBounds.localSize.y;

	    // The controller is updated once at time zero before the object is shown, so its first
	    // visible frame is already posed.
	    entityAnim.AnimController.Update(0f);
	    entityAnim.CurrentTime = 0f;
	    entityAnim.gameObject.SetActive(true);
    }
    /// <summary>
    /// Called by the uikeyeventlistener when an entity is selected and data needs to be populated in the info screen.
    /// </summary>
    public void Init(Game.EntityStatic entityStatic) {
        // Returns early on the same entity. Because of this, re-initialising the same entity never
        // refreshes the price or quantity; it only calls Show again.
        if (selectedEntityStatic == entityStatic) {
            // Check if the entityStatic is different.
            // There is a Unity event hooked up to send something here twice.
            Show();
            return;
        }
        
        selectedEntityStatic = entityStatic;

        // Hide all the other sprite objects (or all the objects that could possibly display this entity's texture
        entitySprite.gameObject.SetActive(false);
        eggSprite.gameObject.SetActive(false);
        entityAnim.gameObject.SetActive(false);
        
        // An earlier load still running would later overwrite this entity's animation, so it is
        // stopped first.
        if (loadingAnimation != null) {
            StopCoroutine(loadingAnimation);
            loadingAnimation = null;
        }

        if (entityStatic.getType() == Game.Shared.EntityType.MONSTER) {
            loadingAnimation = StartCoroutine(LoadMonsterDisplayAnim(entityStatic));

            // The egg and icon are shown only on the core island and the player's zodiac island.
            // Elsewhere the monster shows only its animation.
            if (GameStateManager.Instance.GetCurrentIslandId() == Game.GameServerState.coreIsland().getDatabaseID() ||
                GameStateManager.Instance.GetCurrentIslandId() == Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland().getDatabaseID()) {
                eggSprite.gameObject.SetActive(true);
                
                entitySprite.load(selectedEntityStatic.IconRef);
                
                eggSprite.sprite2D = ((Game.MonsterStatic)selectedEntityStatic).Egg;
            }
        } else {
            // Check if there is an active display for this entity
            entitySprite.gameObject.SetActive(true);

            // Regular entities don't have eggs, so just use the icon as their anim.
            entitySprite.load(selectedEntityStatic.IconRef);
        }
        
        entityName.text = SOLVEDEXLocalization.Instance.getString(selectedEntityStatic.getName());
        // Decorations already in storage show the quantity with a green gradient, and the button
        // label becomes Place instead of a price.
        if (selectedEntityStatic.getType() == Game.Shared.EntityType.DECORATION) {
            long invCount = Game.GameServerState.Instance.getPlayerInventory().count(entityStatic.getDatabaseID());
            if (invCount > 0)
            {
                currencySprite.gameObject.SetActive(false);

                entityCost.gradientTop = new Color(0.98f, 0.96f, 0.04f);
                entityCost.gradientBottom = new Color(0.45f, 0.82f, 0f);
                entityCost.effectColor = new Color(0.004f, 0.29f, 0.02f);

                entityCost.alignment = NGUIText.Alignment.Center;
                entityCost.gameObject.SetActive(true);

                string textToUse = SOLVEDEXLocalization.Instance.getString("LABEL_INVENTORY_QUANTITY_IN_STORAGE");
                // The pattern is a regular expression, so the braces are regex syntax rather than
                // plain text.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("{QUANTITY}");
                textToUse = regex.Replace(textToUse, invCount.ToString());
                
                entityCost.text = textToUse;

                buyButton.GetComponentInChildren<UILabel>().text = SOLVEDEXLocalization.Instance.getString("LABEL_PLACE");
            }
        }

        List<Game.InventoryEntity> costs = selectedEntityStatic.getCost(GameStateManager.Instance.GetCurrentIslandId());
        if (costs != null && costs.Count > 0)
        {
	        // The price is shown only when none are owned. Otherwise the storage text set above is
	        // kept.
	        if (Game.GameServerState.Instance.getPlayerInventory().count(selectedEntityStatic.getDatabaseID()) == 0) {
	            // Show the entity's cost and buy button
	            Game.Shared.Command.GameEntityBuy command =
	                Game.GameServerState.Instance.entityBuy_v2(selectedEntityStatic.getDatabaseID(),
	                                                           GameStateManager.Instance.GetCurrentIsland().getDatabaseID(),
	                                                           0, 0, 0, false);
	            
	            // The cost is computed from a buy command built with the best offer applied, so
	            // the displayed price includes any discount.
	            Game.Shared.Offer selectedOffer = Game.GameServerState.Instance.findBestOffer(command);
	            Game.GameServerState.Instance.applyOffer(command,selectedOffer);
	            List<Game.InventoryEntity> cost = Game.GameServerState.Instance.commandCost(command);
	
	            // A single currency is shown. With no offer, or with several cost entries, the
	            // cost label and currency icon are hidden.
	            if (selectedOffer != null && cost.Count == 1) {
	                entityCost.text = cost[0].getCount().ToString("N0");
	                entityCost.gameObject.SetActive(true);
	                currencySprite.load(cost[0].getStaticData().IconRef);
	                
	                currencySprite.gameObject.SetActive(true);
	                
	                entityCost.alignment = NGUIText.Alignment.Center;
	                if (buyButton.activeInHierarchy) {
	                    buyButton.GetComponentInChildren<UILabel>().text = SOLVEDEXLocalization.Instance.getString("LABEL_BUY");
	                }
	            } else {
	                entityCost.gameObject.SetActive(false);
	                currencySprite.gameObject.SetActive(false);
	            }
	            
	            if (cost != null && cost.Count > 0) {
	                FontProperties.ApplyProperties(cost[0].getStaticData().fontProperties, entityCost);
	            }
	        }
        }
        
        // Show the entity's description
	    UIPanel panel = entityDesc.gameObject.GetComponentInParent<UIPanel>();
	    panel.clipSoftness = new Vector2(4f, 18.5f);
	    
	    string desc = string.Empty;

	    if (selectedEntityStatic.getType() == Game.Shared.EntityType.MONSTER && GameStateManager.Instance.GetCurrentIsland().IslandInfo != Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland())
	    {
		    desc = (selectedEntityStatic as Game.MonsterStatic).getDescription(
			    GameStateManager.Instance.GetCurrentIsland().IslandInfo.getDatabaseID());
	    }
	    else
	    {
		    desc = selectedEntityStatic.getDescription();
	    }
	    
	    entityDesc.text = SOLVEDEXLocalization.Instance.getString(desc);
        
	    UIScrollView scrollView = entityDesc.gameObject.GetComponentInParent<UIScrollView>();
	    scrollView.ResetPosition();

		// Soft clipping at the bottom is only wanted when the text scrolls. Short descriptions are
		// left without a fade.
		if (!scrollView.shouldMoveVertically) {
	        panel.clipSoftness = new Vector2(4f, 0f);
	    }
        
        Show();
    }
    
    /// <summary>
    /// Plays the TweenAlpha component to fade the BladeInfoScreen in
    /// </summary>
    public void Show() {
        closeButton.enabled = true;
        alphaTween.RemoveOnFinished(new EventDelegate(Hidden));
        alphaTween.PlayForward();
    }
    
    /// <summary>
    /// Plays the TweenAlpha component's reverse to fade the BladeInfoScreen out
    /// </summary>
    public void Hide() {
        closeButton.enabled = false;
        alphaTween.PlayReverse();
        // Hidden unregisters itself, so each Hide adds exactly one callback, which runs once.
        EventDelegate.Add(alphaTween.onFinished, Hidden);
    }
    
    /// <summary>
    /// TweenAlpha's callback when the BladeInfoScreen has faded out. Deactivate the BladeInfoScreen
    /// </summary>
    void Hidden() {
        alphaTween.RemoveOnFinished(new EventDelegate(Hidden));
        
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Activates the buyButton
    /// </summary>
    public void ShowBuyButton() {
        buyButton.SetActive(true);
    }
    
    /// <summary>
    /// Deactivates the buyButton
    /// </summary>
    public void HideBuyButton() {
        buyButton.SetActive(false);
    }

    /// <summary>
    /// Puts the selected item into the game to be moved & placed, closes the info screen and forces the game into the move+place mode
    /// </summary>
    public void BuyItem()
    {
        Grid grid = GameObject.FindObjectOfType<Grid>();
        if(grid != null)
        {
            GridChunk gridChunk;
            int gridX, gridY;
            float gridPointX, gridPointY;
            // Tries the grid cell under the screen centre first.
            grid.ScreenPointToGrid(new Vector3(Screen.width / 2, Screen.height / 2, 0), out gridChunk, out gridX, out gridY, out gridPointX, out gridPointY, true);
            
            if(gridChunk != null && Game.GameServerState.Instance.IsGridUnlocked(GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), gridChunk.GridData.gridId))
            {
                StartCoroutine(grid.CreateEntityAtAsync(selectedEntityStatic, gridChunk, gridX, gridY, true, true, (x) => {
                    UIManager.Instance.hud.contextbar_.Enable();
                    UIManager.Instance.PopMenu();
                    x.StartMoving();
                    grid.ObjectPlacementSubmission += grid.PurchaseNewEntity;

                    x.Show();
                }));
            }
            else
            {
                // We need to do a raycast in the middle of the screen to see what chunk we hit
                GridChunk gridChunkToUse = null;
                
                // Try and raycast out from the camera so we can see what chunk we hit
                Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0.0f));
                RaycastHit rayHit = new RaycastHit();
                // If the centre cell is locked or missing, this raycast against the camera mesh
                // picks a placement point instead.
                Physics.Raycast(ray, out rayHit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Camera Mesh"));
                if (rayHit.collider != null)
                {
                    Vector3 hitPosition = rayHit.point;
                    
                    for (int i = 0; i < grid.chunks.Length; ++i)
                    {
                        // Find the closest chunk we can place in
                        if (!Game.GameServerState.Instance.IsGridUnlocked(GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), grid.chunks[i].GridData.gridId)) continue;
                        if (gridChunkToUse == null) {
                            gridChunkToUse = grid.chunks[i];
                            
                        }else if(grid.chunks[i].gridWidth > 5 && grid.chunks[i].gridHeight > 5){
                            // Check if this chunk is closer
                            float distanceOne = Vector3.Distance(hitPosition, gridChunkToUse.transform.position);
                            float distanceTwo = Vector3.Distance(hitPosition, grid.chunks[i].transform.position);
                            if (distanceTwo < distanceOne) {
                                gridChunkToUse = grid.chunks[i];
                            }
                        }
                    }
                    
                    // Nothing happens if there is no unlocked chunk. The same applies when the
                    // raycast hits nothing.
                    if (gridChunkToUse == null) return;
                    StartCoroutine(grid.CreateEntityAtAsync(selectedEntityStatic, gridChunkToUse, Mathf.RoundToInt(gridChunkToUse.gridWidth / 2.0f), Mathf.RoundToInt(gridChunkToUse.gridHeight / 2.0f), true, true, (x) => {
                        UIManager.Instance.hud.contextbar_.Enable();
                        x.StartMoving();
                        grid.ObjectPlacementSubmission += grid.PurchaseNewEntity;
                        
                        UIManager.Instance.PopMenu();
                        
                        CameraScroller cs = Camera.main.GetComponent<CameraScroller>();
                        
                        x.Show();
                        
                        // The camera moves to the new entity at half the zoom range, because it
                        // was placed away from the screen centre.
                        cs.FocusOn(x.transform.position, (cs.minZoom + cs.maxZoom) / 2.0f);
                    }));
                }
            }
        }else{
            Debug.LogError("ERROR: NO GRID FOUND");
        }
    }
}
