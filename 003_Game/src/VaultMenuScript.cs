/*
 * Drives the vault menu's slide-in and slide-out around a VaultUIScript. Awake hooks the menu
 * widget's change event and caches the position and alpha tweens from the vault UI. The first
 * Update initialises the vault UI, realigns the animation root and plays the tweens forward, and
 * this happens only once. Pop plays the tweens in reverse and finishes the menu when the position
 * tween ends.
 */
using UnityEngine;
using Game;

public class VaultMenuScript : MenuScript
{
    #region Editor Variables

    public VaultUIScript vaultUI;
    public UIWidget animationRoot;

    #endregion

    #region Private Variables

    private System.Collections.Generic.List<GameObject> loadedEntries;
    private bool entriesLoaded = false;
    private bool menuLoaded = false;
    private TweenPosition inventoryTweenPosition;
    private TweenAlpha inventoryTweenAlpha;
    private bool boxColliderModified;
    private bool boxColliderEnabled;

    #endregion

	#region MenuScript Overrides

    protected override void Awake()
    {
        base.Awake();

        UIWidget widget = this.GetComponent<UIWidget>();
        // Every change of this menu's widget re-runs WidgetUpdated, so the animation root keeps
        // its anchors.
        widget.onChange += WidgetUpdated;

        inventoryTweenPosition = vaultUI.GetComponent<TweenPosition>();
        inventoryTweenAlpha = vaultUI.GetComponent<TweenAlpha>();
    }

    protected override void Start()
    {
        base.Start();
        this.AnchorToEdges();
    }

	void Update()
	{
        // Runs on the first frame rather than in Start, and menuLoaded makes it run only once.
        if (!menuLoaded)
        {
            vaultUI.Init();
            WidgetUpdated();
            this.Transition(true);
            menuLoaded = true;
        }
	}

    private void Transition(bool forward = true)
    {
        if (forward)
        {
            inventoryTweenPosition.PlayForward();
            inventoryTweenAlpha.PlayForward();
        }
        else
        {
            // TransitionComplete runs when the reverse position tween finishes, so the menu closes
            // only after it has slid out. The delays are zeroed so the exit starts at once.
            EventDelegate.Add(inventoryTweenPosition.onFinished, TransitionComplete);
            inventoryTweenPosition.delay = 0;
            inventoryTweenAlpha.delay = 0;
            inventoryTweenPosition.PlayReverse();
            inventoryTweenAlpha.PlayReverse();
        }
    }

    public override void Pop()
    {
        base.Pop();

        this.Transition(false);
    }

    #endregion

    #region Public Methods

    public void ShowUpgradeMenu()
    {
        // This menu is popped before the upgrade menu is pushed, and the upgrade menu becomes the
        // target's active menu.
        UIManager.Instance.PopMenu();
        AudioManager.PlaySound(SoundOnExit, AudioManager.SoundContext.ANY);

        target.ActiveMenu = UIManager.Instance.PushMenu("menu_upgrade");
        target.ActiveMenu.GetComponent<UpgradeMenuScript>().Init(target as UIStructure);
    }

    public void DestroySelectedItem()
    {
        vaultUI.DestroySelectedItem();
    }

    #endregion

    #region Private Methods

    private void WidgetUpdated()
    {
        // Pins the animation root's right edge to its anchor with zero offset, then makes NGUI
        // recompute and redraw it.
        this.animationRoot.rightAnchor.absolute = 0;
        this.animationRoot.ResetAndUpdateAnchors();
        this.animationRoot.MarkAsChanged();
    }

    #endregion
}
