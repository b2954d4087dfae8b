/*
 * Shows the confirmation popup for a hatched monster. Init fills in the localized message and
 * shows the hatchery's display animation, scaled to fit objectAnimBounds, or a spinner until that
 * animation loads. Hatching and selling each build a server command, apply its best offer and
 * check it before acting through the target UIHatchery; sharing posts a social message. Close
 * turns off all three buttons, raises ConfirmationSubmitted with the shared args, and pops the
 * menu. Awake caches the tweens that Pop reverses, and Start creates args before showing the menu.
 */
using System.Text.RegularExpressions;
using UnityCommon.Anim2D;
using UnityCommon.Singleton;
using UnityEngine;
using Game;

public class HatchMonsterMenuScript : MenuScript
{
    public delegate void ConfirmationSubmittedDelegate(ConfirmationScript.ConfirmationEventArgs args);

    public UILabel notificationText;
    private string monsterName;
    /// <summary>
    /// Created in Start with confirmed false; only HatchCompletedMonster sets confirmed, just
    /// before Close hands it to subscribers.
    /// </summary>
    private ConfirmationScript.ConfirmationEventArgs args;
    public GameObject placeButton;
    public GameObject sellButton;
    public GameObject shareButton;
    public UIWidget objectAnimBounds;
    public
    AnimRenderer2D objectAnim;
    public UIWidget loadingSpinner;
    private TweenPosition positionTween;
    private TweenAlpha alphaTween;
    /// <summary>
    /// Kept from Init so SellCompletedMonster can name the monster in its sell message.
    /// </summary>
    private Game.EntityStatic monsterStatic;

    public event ConfirmationSubmittedDelegate ConfirmationSubmitted;
    public Game.Shared.Offer StoredCommandQueueCollectOffer { get; set; }

    protected override void Start()
    {
        base.Start();
        
        args = new ConfirmationScript.ConfirmationEventArgs();
        args.confirmed = false;

        Show();
    }

    protected override void Awake()
    {
        base.Awake();
        // Cached here because Pop reverses both tweens and hooks TransitionComplete onto the
        // position tween.
        positionTween = GetComponent<TweenPosition>();
        alphaTween = GetComponent<TweenAlpha>();
    }

    public void Init(Game.EntityStatic monster)
    {
        monsterStatic = monster;
        monsterName = monster.getName();

        string localizedMessage = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_MONSTER_HATCH");

        // Regex.Replace swaps every occurrence of the placeholder for the localized species name;
        // braces that do not form a valid quantifier are matched literally.
        Regex regex = new Regex("{MONSTER_SPECIES}");
        localizedMessage = regex.Replace(localizedMessage, SOLVEDEXLocalization.Instance.getString(monsterName));

        notificationText.text = localizedMessage;

        // A loaded display animation is shown at once. While it is still loading, the animation's
        // parent is hidden and a spinner shown until HatchingMonsterAnimLoaded fires. If neither
        // holds, nothing is changed.
        if (target is UIHatchery)
        {
            UIHatchery hatchery = target as UIHatchery;
            if(hatchery.MonsterDisplayAnim != null)
            {
                SetAnimData(hatchery.MonsterDisplayAnim);
            }
            else if(hatchery.LoadingAnimData)
            {
                objectAnim.transform.parent.gameObject.SetActive(false);
                loadingSpinner.gameObject.SetActive(true);
                hatchery.HatchingMonsterAnimLoaded += hatchery_HatchingMonsterAnimLoaded;
            }
        }
    }
    /// <summary>
    /// Runs once. It hides the spinner, shows and fills the animation, replays the parent's
    /// TweenScale from its start, and then unsubscribes itself from the hatchery.
    /// </summary>
    void hatchery_HatchingMonsterAnimLoaded(AnimData2D animData)
    {
        loadingSpinner.gameObject.SetActive(false);
        UIHatchery hatchery = target as UIHatchery;
        objectAnim.transform.parent.gameObject.SetActive(true);
        SetAnimData(animData);
        TweenScale tw = objectAnim.transform.parent.GetComponent<TweenScale>();
        tw.enabled = true;
        tw.delay = 0.01f;
        tw.ResetToBeginning();
        tw.PlayForward();

        hatchery.HatchingMonsterAnimLoaded -= hatchery_HatchingMonsterAnimLoaded;
    }
    private void SetAnimData(AnimData2D animData)
    {
        objectAnim.SortingLayerName = "HUD";

        animData.Looping = true;
        objectAnim.SetAnimData(animData);
        // The position of the controlpoint_cameracenter node on the first argument 0 is added to
        // the current local position.
        Vector2 cameraCenter = (Vector2)objectAnim.AnimController.GetNodePosition(objectAnim.AnimController.FindNodeIDByName("controlpoint_cameracenter"),0);
        objectAnim.transform.localPosition = new Vector3(objectAnim.transform.localPosition.x + cameraCenter.x, objectAnim.transform.localPosition.y+cameraCenter.y, 0);
        objectAnim.transform.localRotation = Quaternion.identity;
        // Starts from a base scale of 100, which the fit below can only shrink.
        objectAnim.transform.localScale = new Vector3(100, 100, 100);

        MeshFilter filter = objectAnim.GetComponent<MeshFilter>();
        UIWidget widget = GetComponent<UIWidget>();

        // The render size is AnimData.size times the mesh's half-extents. Each axis factor is the
        // bounds size over that size, clamped to 0..1, and the smaller factor is applied to all
        // axes. For example, bounds of 200x100 against a render size of 400x100 give factors 0.5
        // and 1, so the scale becomes 50. Without AnimData or a MeshFilter, the scale stays 100.
        if (objectAnim.AnimData != null && filter != null)
        {
            Vector2 charRenderSize = objectAnim.AnimData.size;
            charRenderSize = new Vector2(charRenderSize.x * filter.mesh.bounds.extents.x, charRenderSize.y * filter.mesh.bounds.extents.y);
            Vector2 objectSize = objectAnimBounds.localSize;
            Vector2 scaleFactor = objectSize.DividedBy(charRenderSize);
            scaleFactor = new Vector2(Mathf.Clamp01(scaleFactor.x), Mathf.Clamp01(scaleFactor.y));
            objectAnim.transform.localScale *= scaleFactor.x < scaleFactor.y ? scaleFactor.x : scaleFactor.y;
        }
    }

    public override void Pop()
    {
        base.Pop();
        // The handler is attached before the show tweens play backwards, so TransitionComplete
        // runs when the position tween finishes in reverse.
        EventDelegate.Add(positionTween.onFinished, TransitionComplete);
        positionTween.PlayReverse();
        alphaTween.PlayReverse();
    }

    public void Close()
    {
        placeButton.GetComponent<UIButton>().enabled = false;
        sellButton.GetComponent<UIButton>().enabled = false;
        shareButton.GetComponent<UIButton>().enabled = false;

        if(ConfirmationSubmitted != null) ConfirmationSubmitted.Invoke(args);

        UIManager.Instance.PopMenu();
    }

    public void SetPlaceButtonEnabled(bool enabled)
    {
        SetButtonEnabled(placeButton, enabled);
    }

    public void SetSellButtonEnabled(bool enabled)
    {
        SetButtonEnabled(sellButton, enabled);
    }

    public void SetShareButtonEnabled(bool enabled)
    {
        SetButtonEnabled(shareButton, enabled);
    }

    /// <summary>
    /// Disabling the BoxCollider stops the button from receiving touches. Every child sprite and
    /// label is tinted white when enabled and gray when not.
    /// </summary>
    private void SetButtonEnabled(GameObject buttonRoot, bool enabled)
    {
        Color newColor = enabled ? Color.white : Color.gray;
        buttonRoot.GetComponent<BoxCollider>().enabled = enabled;
        UI2DSprite[] sprites = buttonRoot.GetComponentsInChildren<UI2DSprite>();
        foreach(UI2DSprite sprite in sprites)
        {
            sprite.color = newColor;
        }

        UILabel[] labels = buttonRoot.GetComponentsInChildren<UILabel>();
        foreach (UILabel label in labels)
        {
            label.color = newColor;
        }
    }

    /// <summary>
    /// Marks the confirmation and closes first, then builds the hatcher collect command for the
    /// target's item, applies its best offer and validates it. INSUFFICIENT_BEDS leads either to a
    /// notification or to the insufficient-beds menu. Every other code passes the hatch on to the
    /// UIHatchery.
    /// </summary>
    public void HatchCompletedMonster()
    {
        args.confirmed = true;
        Close();

        Game.Shared.Command.GameHatcherCollect collectQueue =
            GameServerState.Instance.hatcherCollect(target.InstanceItem, 0, -1, -1, false);

        Game.Shared.Offer collectOffer = GameServerState.Instance.findBestOffer(collectQueue);

        GameServerState.Instance.applyOffer(collectQueue, collectOffer);

        Game.Shared.Command.ServerCommand.ValidationCode hatchErrorCode =
            GameServerState.Instance.commandValidate(collectQueue);

        if (hatchErrorCode == Game.Shared.Command.ServerCommand.ValidationCode.INSUFFICIENT_BEDS)
        {
            Grid grid = FindObjectOfType<Grid>();

            // The notification appears only when a castle exists and is at its maximum level; a
            // missing castle also leads to the insufficient-beds menu.
            if (grid.Castle != null &&
                (grid.Castle.InstanceItem as Game.Structure).getLevel() == (grid.Castle.EntityStatic as Game.StructureStatic).maxLevel)
            {
                UIManager.Instance.DisplayNotification("ERROR_NO_BEDS_CASTLE_MAX_LEVEL");
            }
            else
            {
                UIManager.Instance.PushMenu("menu_insufficient_beds", UIManager.Instance.frontPopupRoot);
                // Right after PushMenu the new menu is the top menu. It gets the same target and
                // becomes the target's ActiveMenu before its Init runs.
                InsufficientBedsMenuScript script = UIManager.Instance.TopMenu().GetComponent<InsufficientBedsMenuScript>();
                script.target = target;
                target.ActiveMenu = script.gameObject;
                script.Init();
            }
        }
        // Hatching success
        else
        {
            target.GetComponent<UIHatchery>().HatchCompletedMonster();
        }
    }

    /// <summary>
    /// Nothing is sold here. The command gets its best offer, which is stored on the hatchery as
    /// CraftQueueSellOffer, and a valid command only produces a confirmation message. The sale
    /// itself happens in confirmationScript_ConfirmationSubmitted.
    /// </summary>
    public void SellCompletedMonster()
    {
        Game.Shared.Command.GameCraftQueueSell craftQueueSellQueue = GameServerState.Instance.craftQueueSell(target.InstanceItem);
        (target as UIHatchery).CraftQueueSellOffer = GameServerState.Instance.findBestOffer(craftQueueSellQueue);
        GameServerState.Instance.applyOffer(craftQueueSellQueue, (target as UIHatchery).CraftQueueSellOffer);

        if (GameServerState.Instance.isValidCommand(craftQueueSellQueue))
        {
            string tempMessage = SOLVEDEXLocalization.Instance.getString("CONFIRMATION_SELL_MSG");

            System.Collections.Generic.IList<Game.InventoryEntity> refund = GameServerState.Instance.commandReward(craftQueueSellQueue);

            if (refund.Count == 0)
            {
                //No refund should be given or invalid state, should never get here, but protect against in case it does.
                return;
            }

            Regex regex = new Regex("{MONSTER_NAME}");
            tempMessage = regex.Replace(tempMessage, SOLVEDEXLocalization.Instance.getString(monsterStatic.getName()));

            regex = new Regex("{SELL_PRICE}");
            // Only the first refund entry is used; for example, a count of 3 becomes "3 " followed
            // by the localized item name.
            tempMessage = regex.Replace(tempMessage, refund[0].getCount() + " " + SOLVEDEXLocalization.Instance.getString(refund[0].getStaticData().getName()));

            GameObject confirmation = UIManager.Instance.DisplayConfirmation(tempMessage);

            ConfirmationScript script = confirmation.GetComponent<ConfirmationScript>();

            script.ConfirmationSubmitted += new ConfirmationScript.ConfirmationSubmittedDelegate(confirmationScript_ConfirmationSubmitted);

            // The refund list is returned only after the message has read its values.
            GameServerState.ReturnInventoryEntityList(refund);
        }
    }

    public void ShareCompletedMonster()
    {
        // Compose post
        string message = SOLVEDEXLocalization.Instance.getString("SOCIAL_MESSAGE_BREED");

        Regex regex = new Regex("{MONSTER_SPECIES}");
        message = regex.Replace(message, SOLVEDEXLocalization.Instance.getString(monsterName));

        string[] split = monsterName.Split('_');
        // Takes the last underscore-separated part in lower case, so a name ending in "_Abc" gives
        // "abc". A name with no underscore is used whole.
        string imageName = split[split.Length - 1].ToLower();

        string image = "http://dlc.example/monster_babies/icons/512x512/profile_pic_" + imageName + ".png";
        SOLVEDEXSocial.post(SOLVEDEXSocial.PLATFORMS.FACEBOOK, message, image);
    }

    /// <summary>
    /// Unsubscribes from the dialog first, so one dialog triggers at most one sale. On confirm it
    /// tells the hatchery to sell and pops every menu.
    /// </summary>
    void confirmationScript_ConfirmationSubmitted(object sender, ConfirmationScript.ConfirmationEventArgs args)
    {
        if (sender is ConfirmationScript)
        {
            (sender as ConfirmationScript).ConfirmationSubmitted -= new ConfirmationScript.ConfirmationSubmittedDelegate(confirmationScript_ConfirmationSubmitted);
        }

        if (args.confirmed == true)
        {
            target.GetComponent<UIHatchery>().SellCompletedMonster();
            UIManager.Instance.PopAll();
        }
    }
}
