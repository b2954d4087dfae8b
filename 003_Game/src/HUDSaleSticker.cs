/*
 * Shows a sale sticker on the HUD for one offer at a time, drawn from a queue built from the
 * offers GameServerState reports as valid toasts. QueueToastableOffers rebuilds that queue on
 * start, on token data updates and when an executed command matches the displayed offer's command
 * list. Regaining focus re-queues offers whose showOptions carry bit 4, and island load re-queues
 * those with bit 2. DisplayOffer picks a matching SaleStickerData, spawns its prefab and plays the
 * Enter trigger, and Update hides the sticker when its time runs out. After the relay reports the
 * hide, the next queued offer is shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Game;
using UnityEngine;
using Sirenix.OdinInspector;
using Game.Shared.Command;
using Localization;
using Game.Shared;

public class HUDSaleSticker : MonoBehaviour
{
    /// <summary>
    /// Inspector rule that ties offers to a sticker look. An offer matches by database id in
    /// validOffers, or when any of the offer's own ValidStrings contains one of validStrings as a
    /// substring. label is a localization key whose {PERCENT} token is filled in by DisplayOffer.
    /// </summary>
    [System.Serializable]
    public class SaleStickerData
    {
        [ShowInInspector, SerializeField, EntityField(typeof(EntityStatic))] protected List<int> validEntities;
        [ShowInInspector, SerializeField, EntityField(typeof(Offer))] protected List<int> validOffers;
        [ShowInInspector, SerializeField] protected List<string> validStrings;

        [SerializeField, ShowInInspector, QUANEROKey(typeof(string))]
        public string label;
        [ShowInInspector]
        public GameObject spritePrefab;

        public List<int> ValidOffers { get { return validOffers; } }
        public List<int> ValidEntities { get { return validEntities; } }
        public List<string> ValidStrings { get { return validStrings; } }
    }

    public GameObject graphicRoot;
    public UILabel titleLabel;
    public UILabel timerLabel;
    public Animator animator;

    public Offer testOffer;
    public SaleStickerEventRelay eventRelay;
    public bool allowTouch;

    [SerializeField] public List<SaleStickerData> stickerData;

    /// <summary>
    /// Null means no sticker is up. The queue logic tests this before it starts a new display.
    /// </summary>
    private Offer displayedOffer;
    private TokenStatic tokenStatic;
    private SaleStickerData activeStickerData;
    private SaleStickerProperties activeStickerProperties;
    private List<GameObject> children;
    /// <summary>
    /// Time at which Update stops keeping the sticker up, set by DisplayOffer or ScheduleHide.
    /// </summary>
    private ServerTime hideAt;

    /// <summary>
    /// Result of the last server query; OnApplicationFocus and island load filter this cached list
    /// again instead of querying.
    /// </summary>
    private List<Offer> toastableOffers;
    private Queue<Offer> toastQueue; 

    /// <summary>
    /// Runs after Awake, so toastQueue already exists when QueueToastableOffers clears it.
    /// </summary>
    private void Start()
    {
        QueueToastableOffers();        
        GameServerState.Instance.TokenDataUpdated += OnTokenDataUpdated;
        GameServerState.Instance.CommandExecuted += OnCommandExecuted;
        if (eventRelay != null)
        {
            // The relay's hidden event triggers StickerHidden, which moves on to the next queued
            // offer.
            eventRelay.OnStickerHidden += eventRelay_OnStickerHidden;
        }
    }

    private void QueueToastableOffers()
    {        
        // The queue is rebuilt from scratch on every call, so offers no longer toastable drop out.
        toastQueue.Clear();

        toastableOffers = GameServerState.Instance.getValidToasts();
        List<Offer> offersToToast = DetermineOffersToToast(toastableOffers);
        if (offersToToast == null || offersToToast.Count == 0)
        {
            if (activeStickerData != null)
            {
                HideOffer();
            }
            return;
        }

        // The current sticker stays up only while at least one of its configured offer ids is
        // still in the toastable list; otherwise it is hidden.
        if (activeStickerData != null)
        {
            bool hideSticker = true;
            SortedDictionary<int, Offer> offerList = GameServerState.Instance.getStaticData().offerList();
            foreach (int offerID in activeStickerData.ValidOffers)
            {
                if (offerList.ContainsKey(offerID) && toastableOffers.Contains(offerList[offerID]))
                {
                    hideSticker = false;
                    break;
                }
            }

            if (hideSticker)
            {
                HideOffer();
            }
        }

        // Offers are queued without being shown, so only one display starts below, and only if
        // nothing is already showing.
        foreach (Offer offer in offersToToast)
        {
            if (offer != null)
            {
                QueueDisplayOffer(offer, false);
            }
        }

        if (displayedOffer == null)
        {
            DisplayQueuedOffer();
        }
    }

    /// <summary>
    /// With focus lost, nothing is queued, but a queued offer can still be shown if none is
    /// displayed.
    /// </summary>
    private void OnApplicationFocus(bool focusStatus)
    {
        List<Offer> offersToToast = DetermineOffersToToast(toastableOffers);

        foreach (var toast in offersToToast)
        {

            // Only offers whose showOptions has bit 4 set are re-queued on regaining focus.
            if (focusStatus && 
                offersToToast != null &&
                (toast.showOptions & 4) == 4)
            {
                QueueDisplayOffer(toast, false);
            }
        }

        if (displayedOffer == null)
            DisplayQueuedOffer();
    }

    void GameStateManager_IslandLoadComplete()
    {
        List<Offer> offersToToast = DetermineOffersToToast(toastableOffers);
        foreach(var toast in offersToToast) 
        
        {
            // Island load re-queues offers whose showOptions has bit 2 set.
            if (toast != null &&
                (toast.showOptions & 2) == 2)
            {
                QueueDisplayOffer(toast, false);
            }
        }

        if (displayedOffer == null)
            DisplayQueuedOffer();
    }

    /// <summary>
    /// The queue is created here because Start and the event handlers all use it. The initial
    /// HideOffer plays Exit so the sticker starts hidden.
    /// </summary>
    void Awake()
    {
        tokenStatic = null;
        displayedOffer = null;        
        toastQueue = new Queue<Offer>();

        GameStateManager.Instance.IslandLoadComplete += GameStateManager_IslandLoadComplete;
      
        HideOffer();
    }

    /// <summary>
    /// Skips an offer already queued or already on screen, so each offer appears at most once
    /// between the two.
    /// </summary>
    private void QueueDisplayOffer(Offer offer, bool attemptToDisplay = true)
    {
        if (!toastQueue.Contains(offer) && offer != displayedOffer)
        {
            toastQueue.Enqueue(offer);
        }

        if (attemptToDisplay && displayedOffer == null && toastQueue.Count > 0)
        {
            DisplayQueuedOffer();
        }
    }

    /// <summary>
    /// Keeps offers that are enabled and inside their personal valid time. An offer with no
    /// representative entity is always kept. An offer with an entity is kept only if the player
    /// owns at least one of that entity and no earlier offer used it. For example, A (entity X,
    /// owned), B (entity X) and C (no entity) give [A, C].
    /// </summary>
    private List<Offer> DetermineOffersToToast(List<Offer> toastableOffers)
    {
        List<Offer> toasts = new List<Offer>();
        List<EntityStatic> repEntities = new List<EntityStatic>();

        for(int i = 0; i < toastableOffers.Count; i++)
        {
            var offer = toastableOffers[i];

            if (offer.isDisabled() || !offer.PersonalValidTime.isActiveAt(GameServerState.Instance.getTime()))
            {
                continue;
            }
            else
            {
                if (offer.getRepresentativeEntity() == null ||
                    (offer.getRepresentativeEntity() != null && GameServerState.Instance.getPlayerInventory().count( offer.getRepresentativeEntity().getDatabaseID()) > 0 && !repEntities.Contains(offer.getRepresentativeEntity())))
                {
                    toasts.Add(offer);
                    repEntities.Add(offer.getRepresentativeEntity());

                }
            }
        }
        
        return toasts;
    }


    /// <summary>
    /// Ignores null and the offer already shown. Otherwise it chooses the first SaleStickerData
    /// that matches by id or by string, and hides instead if none matches or the offer is the
    /// default offer.
    /// </summary>
    public void DisplayOffer(Offer offer)
    {
        if (offer == null || offer == displayedOffer)
        {
            return;
        }

        displayedOffer = offer;
        tokenStatic = null;

        if (displayedOffer.getRepresentativeEntity() != null && displayedOffer.getRepresentativeEntity() is TokenStatic)
        {
            tokenStatic = displayedOffer.getRepresentativeEntity() as TokenStatic;            
        }


        // find a SaleStickerData object that matches the desplayedOffer id.
        activeStickerData = null;
        bool valid = false;
        foreach (SaleStickerData saleStickerData in stickerData)
        {
            if (saleStickerData.ValidOffers.Contains(offer.getDatabaseID()))
            {
                activeStickerData = saleStickerData;
                break;
            }
            else if (saleStickerData != null && saleStickerData.ValidStrings != null)
            {                
                foreach (string validString in saleStickerData.ValidStrings)
                {
                    if (offer.ValidStrings.Any(x => x.Contains(validString)))
                    {
                        valid = true;
                        activeStickerData = saleStickerData;
                        break;
                    }
                }
            }
            if (valid)
            {
                break;
            }
        }

        // if we cant find one or our offer is the default offer just hide
        if (activeStickerData == null || displayedOffer.isDefaultOffer())
        {
            HideOffer();
            return;
        }

        // hideAt becomes the earlier of now plus toastDuration and the offer's personal end time.
        // For example, with now at t, toastDuration 600 and an end at t+300, hideAt is t+300.
        ServerTime personalizedHideAt = GameServerState.Instance.getTime();
        personalizedHideAt.addTime(offer.toastDuration);
        hideAt = offer.PersonalValidTime.endTime().isAfter(personalizedHideAt) ?
                 personalizedHideAt : offer.PersonalValidTime.endTime();

        // If the end time is not valid, the toast duration alone decides.
        if (!hideAt.isValid()) hideAt = personalizedHideAt;

        // A token description takes the timer label's place, and Update then leaves the label
        // alone.
        if ((tokenStatic != null) && (tokenStatic.getDescription() != string.Empty))
            timerLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(tokenStatic.getDescription());



        // The previous prefab instance is destroyed so graphicRoot holds only one sticker graphic.
        if (activeStickerProperties != null)      
            NGUITools.Destroy(activeStickerProperties.gameObject);

        activeStickerProperties = NGUITools.AddChild(graphicRoot, activeStickerData.spritePrefab).GetComponent<SaleStickerProperties>();
        activeStickerProperties.Init(displayedOffer);

        string tempString = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(activeStickerData.label);
        // The {PERCENT} token in the localized label is replaced by the discount text from the
        // spawned prefab.
        tempString = Regex.Replace(tempString, "{PERCENT}", activeStickerProperties.Discount());
        titleLabel.text = tempString;

        Show();
    }

    public void ScheduleHide(ServerTime hideAt)
    {
        this.hideAt = hideAt;
    }

    /// <summary>
    /// The collider is what lets OnClick receive touches. Resetting the opposite trigger stops a
    /// pending Exit from firing after Enter.
    /// </summary>
    private void Show()
    {
        GetComponent<BoxCollider>().enabled = true;
        animator.ResetTrigger("Exit");
        animator.SetTrigger("Enter");
    }

    [ContextMenu("Function - Hide")]
    public void HideOffer()
    {
        animator.ResetTrigger("Enter");
        animator.SetTrigger("Exit");
        displayedOffer = null;
    }

    /// <summary>
    /// Each frame, the sticker stays up while the offer's end time is still ahead and either hideAt
    /// is valid and still ahead, or the offer is showAlways and is the only one left in the queue.
    /// Meanwhile the timer label counts down the hours remaining; in every other case the sticker
    /// is hidden.
    /// </summary>
    private void Update()
    {
        if (displayedOffer != null)
        {
            if ((GameServerState.Instance.getTime().elapsedSeconds(displayedOffer.PersonalValidTime.endTime()) > 0))
            {                
                if ((displayedOffer.showAlways && (toastQueue.Count == 1 && toastQueue.Peek() == displayedOffer))||
                    (hideAt.isValid() && GameServerState.Instance.getTime().elapsedSeconds(hideAt) > 0))
                {
                    if ((tokenStatic == null) || (tokenStatic.getDescription() == string.Empty))
                        timerLabel.text = UnityCommon.Util.Utils.FormatTimeHours(displayedOffer.PersonalValidTime.secondsRemaining());
                }
                else
                {
                    HideOffer();
                }
            }
            else
            {
                HideOffer();
            }
        }
    }

    /// <summary>
    /// Disabling the collider stops clicks on the hidden sticker before the next offer is shown.
    /// </summary>
    private void StickerHidden()
    {
        Debug.Log("HUDSaleSticker: Sticker Hidden.");
        GetComponent<BoxCollider>().enabled = false;
        if (toastQueue.Count > 0)
        {
            DisplayQueuedOffer();
        }
    }

    /// <summary>
    /// If any queued offer is showAlways, the dequeued offer is put back at the tail, so the queue
    /// keeps cycling. For example, [A(showAlways), B] becomes [B, A] while A shows, then B shows,
    /// then A again.
    /// </summary>
    private void DisplayQueuedOffer()
    {
        if (toastQueue.Count > 0)
        {
            bool alwaysShow = toastQueue.Count(x => x.showAlways == true) > 0;

            var nextOffer = toastQueue.Dequeue();
            if (alwaysShow)
            {
                QueueDisplayOffer(nextOffer, false);
            }

            DisplayOffer(nextOffer);
        }
    }

    /// <summary>
    /// Clicks reach the prefab only when allowTouch is set and a sticker graphic exists.
    /// </summary>
    private void OnClick()
    {
        if (activeStickerProperties != null && allowTouch)
        {
            activeStickerProperties.OnClick();
        }
    }

    void OnTokenDataUpdated()
    {
        QueueToastableOffers();
    }

    /// <summary>
    /// Rebuilds the queue for each entry in the displayed offer's command list that equals the
    /// executed command's type.
    /// </summary>
    void OnCommandExecuted(ServerCommand command)
    {
        if (displayedOffer == null || displayedOffer.isDefaultOffer())
            return;

        foreach (int commandType in displayedOffer.commands)
        {
            if (commandType == command.commandType())
            {
                QueueToastableOffers();
            }
        }
    }

    private void eventRelay_OnStickerHidden()
    {
        StickerHidden();
    }

    /// <summary>
    /// Removes all four handlers so the singletons and the relay do not call into a destroyed
    /// object.
    /// </summary>
    void OnDestroy()
    {
        if (eventRelay != null)
        {
            eventRelay.OnStickerHidden -= eventRelay_OnStickerHidden;
        }

        GameServerState.Instance.TokenDataUpdated -= OnTokenDataUpdated;
        GameServerState.Instance.CommandExecuted -= OnCommandExecuted;
        GameStateManager.Instance.IslandLoadComplete -= GameStateManager_IslandLoadComplete;
    }
}
