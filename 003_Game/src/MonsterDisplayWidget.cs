/*
 * Shows a monster's animation inside a UI widget that tracks a game entity. Init stores the
 * target, reuses or adds a follow component bound to a named point, then starts a coroutine that
 * loads the monster's animation for the player's core island, shrinks it to fit animBounds and
 * fires the show trigger. Awake caches the Animator that Hide and the coroutine use.
 */
using UnityEngine;
using System.Collections;
using UnityCommon.Anim2D;
public class MonsterDisplayWidget : MonoBehaviour
{


    private UIGameEntity target;
    public AnimRenderer2D animRenderer;
    private UIFollowAnimNode followAnimNode;
    public UIWidget animBounds;
    private Animator animator;


    public void Init(UIGameEntity target, Game.EntityStatic entityStatic)
    {
        this.target = target;
        followAnimNode = GetComponent<UIFollowAnimNode>();
        if (followAnimNode == null)
            followAnimNode = gameObject.AddComponent<UIFollowAnimNode>(); 
        followAnimNode.Init(target, "controlpoint_monster"); 
        StartCoroutine(SetupMonsterAnim(entityStatic));
    }


    public void Hide()
    {
        animator.SetTrigger("HideDisplay");
    }
    public void DestroyDisplay()
    {
        NGUITools.Destroy(gameObject);
    }

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    protected virtual IEnumerator SetupMonsterAnim(Game.EntityStatic entityStatic)
    {
        var MonsterData = Game.GameServerState.Instance.getStaticData().monsterContainer(entityStatic.getDatabaseID());
        var pss = Game.GameServerState.Instance.getStaticData().getPlayerStaticState();
        int coreIslandId = pss.getCoreIslandId();
        var startTime = System.DateTime.Now;
   
        // Only the entry whose island matches the core island is used; the loop breaks after the
        // first match.
        foreach (MonsterDataContainer.IslandEntry ie in MonsterData.IslandData)
        {
            IslandDataContainer islandcontainer = Game.GameServerState.Instance.getStaticData().islandContainer(ie.island.Id);
            if(islandcontainer.getDatabaseID() == coreIslandId){
                MonsterDataIsland mdi = null;
                var r = new DLC.WaitForObjLoadRequest<MonsterDataIsland>(ie.data.IslandMonsterData);
                // Suspends the coroutine until the island data has loaded.
                yield return r;
                mdi = r.Result;
                    
                animRenderer.SortingLayerName = "HUD";
                var info = mdi.DefaultAnimation;
                // The clone is made looping, so the loaded asset itself is left unchanged.
                var animData = Instantiate(info);
                animData.Looping = true;

                animRenderer.SetAnimData(animData);
                animRenderer.transform.localRotation = Quaternion.identity;
                animRenderer.transform.localScale = new Vector3(100, 100, 100);
                        
                        
                        
                animRenderer.SortingLayerOrder = 0;

                MeshFilter meshFilter = animRenderer.GetComponent<MeshFilter>();
                if(animRenderer.AnimData != null && meshFilter != null) {

                    Vector2 dataSize = animRenderer.AnimData.size;
                    dataSize = new Vector2(dataSize.x * meshFilter.mesh.bounds.extents.x, dataSize.y * meshFilter.mesh.bounds.extents.y);

                    Vector2 uiSize = animBounds.localSize;
                    // Example: a 200x100 widget and 400x400 data give (0.5, 0.25); the smaller
                    // factor, 0.25, takes the scale from 100 to 25. Clamp01 means the animation
                    // only shrinks, never grows.
                    Vector2 scaleDelta = uiSize.DividedBy(dataSize);
                    scaleDelta = new Vector2(Mathf.Clamp01(scaleDelta.x), Mathf.Clamp01(scaleDelta.y));

                    animRenderer.transform.localScale *= scaleDelta.x < scaleDelta.y ? scaleDelta.x : scaleDelta.y;
                }
                break;
            }

            // After 16 ms of scanning, waits one frame before going on.
            if ((System.DateTime.Now - startTime).TotalMilliseconds >= 16) {
                yield return null;
                startTime = System.DateTime.Now;
            }
        }

        // Fires even when no entry matched the core island.
        animator.SetTrigger("ShowDisplay");
    }
}
