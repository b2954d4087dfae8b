/*
 * Shows a piggybank status popup with the diamond reward computed for collecting the piggybank.
 * Start subscribes to the HUD's item quantity changes, records the current piggybank coin count
 * and computes the figure; OnDestroy removes the subscription. When the coin count passes a
 * threshold step, the handler plays the vault tween and the entering animation, refreshes the
 * figure and starts a countdown. Update uses that countdown to trigger the exit animation.
 */
using Game;
using Game.Shared;
using Game.Shared.Command;
using System.Collections.Generic;

public class PiggybankStatusScript : UnityEngine.MonoBehaviour
{
    private const long TIME_TO_EXIT = 1000; // 1 second (milliseconds)

    public UILabel capacityLabel;
    public TweenScale vaultScaleTween;
    public UnityEngine.Sprite defaultGradient;
    public UnityEngine.Sprite overflowGradient;

    UnityEngine.Animator animator;

    private const float DISPLAY_DELAY = 3.0f;
    private float displayDelay;

    private long currentCoins;

    /// <summary>
    /// Coin step that triggers the popup. It must not be zero, because the handler takes the count
    /// modulo it.
    /// </summary>
    public long threshhold = 10000000L;

    private bool readyToShow = true;

    void Awake()
    {
        animator = GetComponent<UnityEngine.Animator>();
    }

    void Start()
    {
        UIManager.Instance.hud.ItemQuantityModified += Hud_ItemQuantityModified;
        currentCoins = GameServerState.Instance.getActivePlayer().getInventory().count(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID());
        UpdateCapacity();
    }

    void OnDestroy()
    {
        UIManager.Instance.hud.ItemQuantityModified -= Hud_ItemQuantityModified;
    }

    void Hud_ItemQuantityModified(HUDScript.ItemQuantityModifiedArgs args)
    {
        // No reaction while no island is loaded.
        if (GameStateManager.Instance.GetCurrentIsland() == null)
            return;

        for (int i = 0; i < args.inventoryEntities.Length; ++i)
        {
            // Only the piggybank coin entry matters; the loop stops at the first one.
            if (args.inventoryEntities[i].getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID())
            {
                if (currentCoins != args.inventoryEntities[i].getCount())
                {
                    // currentCoins moves only when the popup shows, so gains add up until a test
                    // passes. With the default 10,000,000 and 4,000,000 stored, 12,000,000 fails
                    // both tests, but 14,000,000 meets the difference. From 15,000,000 stored, a
                    // count of 20,000,000 (or 0) passes as an exact multiple.
                    if ((args.inventoryEntities[i].getCount() - currentCoins) >= threshhold || args.inventoryEntities[i].getCount() % threshhold == 0)
                    {
                        vaultScaleTween.ResetToBeginning();
                        vaultScaleTween.PlayForward();
                        readyToShow = false;

                        if (animator != null)
                        {
                            // Clearing the opposite trigger keeps a pending exit from firing right
                            // after the entry.
                            animator.ResetTrigger("Exiting");
                            animator.SetTrigger("Entering");
                        }

                        // Restarts the three-second countdown even when the popup is already
                        // showing.
                        displayDelay = DISPLAY_DELAY;

                        UpdateCapacity();
                        currentCoins = args.inventoryEntities[i].getCount();
                    }
                }
                break;
            }
        }
    }

    void Update()
    {
        if (displayDelay > 0)
        {
            // Counts down by frame time. The exit fires once, on the frame the delay reaches zero
            // or below, because the delay is then no longer positive.
            displayDelay -= UnityEngine.Time.deltaTime;

            if (displayDelay <= 0.0f)
            {
                if (animator != null)
                {
                    animator.ResetTrigger("Entering");
                    animator.SetTrigger("Exiting");
                }

                readyToShow = true;
            }
        }
    }

    void UpdateCapacity()
    {
        // Asks the game state for a piggybank collect using the hammer and the inventory coin
        // count rather than currentCoins. It then applies the strongest diamond-multiplier offer,
        // so the figure includes that bonus.
        GamePiggybankCollect piggy = GameServerState.Instance.collectPiggybank(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankHammer().getDatabaseID(), GameServerState.Instance.getActivePlayer().getInventory().count(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID()), null);
        Offer offer = GameServerState.Instance.findStrongestOffer(piggy, Offer.CouponType.DIAMOND_MULTIPLIER, false);
        GameServerState.Instance.applyOffer(piggy, offer);

        // Stays 0 unless the reward list holds a diamonds entry; if several do, the last one sets
        // the text.
        capacityLabel.text = "0";

        IList<InventoryEntity> rewards = piggy.reward(GameServerState.Instance.getActivePlayer());
        for (int j = 0; j < rewards.Count; j++)
        {
            if (rewards[j].getDatabaseID() == GameServerStateBase.DiamondsID())
            {
                capacityLabel.text = HUDScript.ToFormattedThousands(rewards[j].getCount());
            }
        }
    }

    void TriggerVaultScaleTween()
    {
        vaultScaleTween.ResetToBeginning();
        vaultScaleTween.PlayForward();
    }

    public void ShowPiggybank()
    {
        ShowPiggybankMenu(null, null);
    }

    public static void ShowPiggybankMenu(string mailId, string attachmentId)
    {
        // Without a Grid in the scene, the menu is not opened.
        var grid = UnityEngine.Object.FindObjectOfType<Grid>();
        if (grid != null)
        {
            // Any selected entity is cleared before the piggybank menu is pushed, and the menu is
            // initialised with no target.
            grid.DeselectEntity();

            var menu = UIManager.Instance.PushMenu("menu_piggybank");
            var menuScript = menu.GetComponent<PiggybankMenuScript>();
            menuScript.target = null;
            menuScript.Init();
        }
    }
}
