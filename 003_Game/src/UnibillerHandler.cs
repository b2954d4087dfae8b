/*
 * Wraps Unibill in-app purchases with a server-side receipt check. purchase() takes purchaseLock,
 * remembers the item and offer, and starts the store purchase; on completion the receipt goes to
 * validateReceiptOnline, which records it as unverified, saves the list to a file and sends a
 * verify command. The answer arrives through onSuccessfulPurchase or onFailedPurchase, which drop
 * or keep the record, release the lock and queue reward mail for collectIAP. update() periodically
 * retries initialisation or resends every recorded receipt, so receipts persist across restarts
 * until accepted or reported already rewarded. A linked UnibillerMenu is notified throughout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using Game.Shared;
using Game.Shared.Command;
using MailSystem;
using Unibill;
using UnityEngine;
using javax.json;

public class UnibillerHandler
{
    /// <summary>
    /// Names the storage pack used by setupFileSystem, SaveFile and LoadFile for the receipt list.
    /// </summary>
    const string PACK_NAME = "solvedexUnibill";
    
    static bool DEBUG = false;
    /// <summary>
    /// JSON key under which Save writes, and Load reads, the receipt array.
    /// </summary>
    const string RECEIPTS_KEY = "rs";
    /// <summary>
    /// Server message meaning the receipt was already rewarded; onFailedPurchase then discards the
    /// record instead of keeping it.
    /// </summary>
    const string ERROR_REWARDED = "ALREADY_REWARDED";
    const string ERROR_UNIBILL = "UNIBILL_ERROR";
    /// <summary>
    /// Number of update() calls between periodic checks; the check fires when clearTick_ exceeds
    /// it, so after 60001 calls counting from zero.
    /// </summary>
    const int CHECK_UNVERIFIED_DELAYED = 60000;
    
    static UnibillerHandler inst;
    /// <summary>
    /// Lazily creates the single handler on first access; the constructor then loads saved receipts
    /// and starts Unibill initialisation.
    /// </summary>
    public static UnibillerHandler Instance
    {
        get
        {
            if (inst == null) inst = new UnibillerHandler();
            return inst;
        }
    }
    int clearTick_;
    /// <summary>
    /// True only after Unibill reported SUCCESS; gates getItems and decides whether update retries
    /// Initialise or revalidates receipts.
    /// </summary>
    bool successInit;
    PurchasableItem lastItem_;
    /// <summary>
    /// Offer database ID from the last purchase() call, or -1 when none; it decides which offer
    /// validateReceiptOnline applies.
    /// </summary>
    int lastOfferID_ = -1;

    /// <summary>
    /// Reward mails from verified purchases waiting for collectIAP to claim their attachments.
    /// </summary>
    List<Mail> collectQueue;
    UnibillerMenu menu_;
    
    /// <summary>
    /// Held from purchase() until the store reports failure or the server's verification answer
    /// arrives, so only one purchase runs at a time.
    /// </summary>
    public bool purchaseLock{get;private set;}
    List<UnverifiedReceipt> unverified_receipts;
    
    public UnibillerHandler()
    {
        // Without the inventory resource the constructor returns before creating the lists,
        // loading saved receipts or subscribing to Unibill events.
        if (Resources.Load("unibillInventory.json") == null)
        {
            SOLVEDEXDebug.LogError("You must define your purchasable inventory within the inventory editor!");
            return;
        }
        unverified_receipts = new List<UnverifiedReceipt>();
        collectQueue = new List<Mail>();
        // File system setup must precede Load, which reads from the same pack.
        SOLVEDEXSocial.setupFileSystem(PACK_NAME);
        Load();
        
        // Handlers are attached before Initialise so a ready callback raised during initialisation
        // reaches onBillerReady.
        Unibiller.onBillerReady += onBillerReady;
        Unibiller.onTransactionsRestored+=onTransactionsRestored;
        Unibiller.onPurchaseFailed +=onFailed;
        Unibiller.onPurchaseCompleteEvent += onPurchased;
        Unibiller.onPurchaseRefunded  += onPurchaseRefunded;
        
        Unibiller.Initialise(null);
    }
    
    public void linkMenu(UnibillerMenu menu)
    {
        menu_ = menu;
    }
    
    public void unlinkMenu()
    {
        menu_ = null;
    }
    
    void Log(string msg)
    {
        if (DEBUG) SOLVEDEXDebug.Log("UnibillerHandler: " + msg);
    }
    
    /// <summary>
    /// Returns the first entry whose receipt string compares equal, skipping entries with a null
    /// receipt; null if none matches.
    /// </summary>
    public UnverifiedReceipt getUnverifiedReceipt(string receipt)
    {
        foreach (UnverifiedReceipt u in unverified_receipts)
        {
            if (u.receipt != null && u.receipt.CompareTo(receipt) == 0)
            {
                return u;
            }
        }
        return null;
    }
    
    public bool hasUnverifiedReceipt(string receipt)
    {
        return getUnverifiedReceipt(receipt) != null;
    }
    
    /// <summary>
    /// Removes only the first match and returns at once, which also stops the enumeration right
    /// after the list changes.
    /// </summary>
    public void removeUnverifiedReceipt(string receipt)
    {
        foreach (UnverifiedReceipt u in unverified_receipts)
        {
            if (u.receipt != null && u.receipt.CompareTo(receipt) == 0)
            {
                unverified_receipts.Remove(u);
                return;
            }
        }
    }
    
    public void cleanUnverifiedReceipts()
    {
        // Drops records with a null or empty receipt; Save and Load both call this, so such
        // entries are neither persisted nor kept after loading.
        unverified_receipts.RemoveAll(u => u.receipt == null || u.receipt.CompareTo(string.Empty) == 0);
    }
    
    public void init()
    {
        
    }
    
    public void update()
    {
        // Counts calls; past the threshold the counter resets and, if the server is ready, either
        // retries Unibill initialisation or resends all recorded receipts. When the server is not
        // ready the counter is already reset, so the next attempt waits a full period.
        clearTick_++;
        if (clearTick_ > CHECK_UNVERIFIED_DELAYED)
        {
            clearTick_=0;
            if (!GameServerState.Instance.ready()) return;
            if (!successInit)
            {
                Unibiller.Initialise(null);
            }
            else
            {
                validateUnverifiedReceipts();
            }
        }
        
    }
    
    /// <summary>
    /// Finalizer persists the receipts and detaches the Unibill handlers attached in the
    /// constructor.
    /// </summary>
    ~UnibillerHandler()
    {
        Save();
        Unibiller.onBillerReady -= onBillerReady;
        Unibiller.onTransactionsRestored -= onTransactionsRestored;
        Unibiller.onPurchaseFailed -= onFailed;
        Unibiller.onPurchaseCompleteEvent -= onPurchased;
        Unibiller.onPurchaseRefunded  -= onPurchaseRefunded;
    }
    
    /// <summary>
    /// Writes the cleaned receipt list as an object holding the array under RECEIPTS_KEY to the
    /// unverified_receipts file in the pack.
    /// </summary>
    public void Save()
    {
        JsonObjectBuilder job = GameServerState.getJsonFactory().createObjectBuilder();
        cleanUnverifiedReceipts();
        ArrayList json_rs = new ArrayList();
        foreach (UnverifiedReceipt u in unverified_receipts)
        {
            if (u.receipt != null) json_rs.Add(u.toJson());
        }

        job.add(RECEIPTS_KEY, new JsonArray(json_rs));
        SOLVEDEXSocial.SaveFile(PACK_NAME, "unverified_receipts",job.build().toString());
    }
    
    /// <summary>
    /// Appends receipts from the saved file to the list; an empty file string means nothing was
    /// saved. Each array entry must hold the receipt fields under an "obj" key.
    /// </summary>
    public void Load()
    {
        string load = SOLVEDEXSocial.LoadFile(PACK_NAME, "unverified_receipts");
        if (load.Equals(string.Empty)) return;
        JsonObject loadObject = JsonReader.createReader(load).readObject();
        if (loadObject.containsKey(RECEIPTS_KEY))
        {
            JsonArray rs = loadObject.getJsonArray(RECEIPTS_KEY);
            
            for (int i=0; i < rs.size();i++)
            {
                unverified_receipts.Add(new UnverifiedReceipt(rs.getJsonObject(i).getJsonObject("obj")));
            }
            
        }
        cleanUnverifiedReceipts();
    }
    
    
    /// <summary>
    /// Records whether initialisation succeeded and sets clearTick_ 100 short of the threshold:
    /// from 59900, the 101st following update() call reaches 60001 and runs the check, so receipts
    /// are revalidated soon after the biller is ready.
    /// </summary>
    void onBillerReady (UnibillState state) {
        Log("onBillerReady:" + state);
        if (menu_ != null) menu_.onBillerReady(state);
        successInit = (state == UnibillState.SUCCESS);
        clearTick_ = CHECK_UNVERIFIED_DELAYED-100;
    }
    
     void onTransactionsRestored (bool success) {
         Log("Transactions restored.");
         if (menu_ != null) menu_.onTransactionsRestored(success);
     }
    
    /// <summary>
    /// Forwards the store receipt to the server with the item ID and the offer remembered by
    /// purchase(); purchaseLock stays held until verification answers.
    /// </summary>
    void onPurchased (Unibill.PurchaseEvent event_) {
        
        PurchasableItem item = event_.PurchasedItem;
        
        Log("Purchase OK: "+item.Id);
        Log(String.Format("{0} has now been purchased {1} times.", item.name, Unibiller.GetPurchaseCount(item)));
        
        
        if (menu_ != null) menu_.onPurchased(item);

        
        
        validateReceiptOnline(event_.Receipt, item.Id, lastOfferID_);
 
    }
    
    /// <summary>
    /// A store-side failure never reaches the server, so the lock and the menu blocker are released
    /// here.
    /// </summary>
    void onFailed (Unibill.PurchaseFailedEvent event_) {
        
        PurchasableItem item = event_.PurchasedItem;
        Log("Purchase failed: " + item.Id + " Reason: " + event_.Reason + " Message: " + event_.Message);
        if (menu_ != null) menu_.onFailed(item);
        if (menu_ != null) menu_.setBlockerEnabled(false, string.Empty);
        purchaseLock = false;
    }
    
    /// <summary>
    /// Notifies the menu and hides its blocker; purchaseLock is left unchanged.
    /// </summary>
    void onPurchaseRefunded(PurchasableItem obj)
    {
        Log("Purchase refunded");
        if (menu_ != null) menu_.onPurchaseRefunded(obj);
        if (menu_ != null) menu_.setBlockerEnabled(false, string.Empty);
    }
    
    void onPurchaseDeferred(PurchasableItem item)
    {
        Log(item.localizedTitle + " is waiting approval!");
        if (menu_ != null) menu_.onPurchaseRefunded(item);
        if (menu_ != null) menu_.setBlockerEnabled(false, string.Empty);
        purchaseLock = false;
    }
    
    
    /*VERIFICATIONS*/
    void validateUnverifiedReceipts()
    {
        Log("Validating Unverifed Receipts");
        // The list is null when the constructor returned early for a missing inventory.
        if (unverified_receipts == null) return;
        foreach (UnverifiedReceipt u in unverified_receipts)
        {
            // Each recorded receipt is resent with its stored product and offer IDs.
            validateReceiptOnline(u.receipt,u.productId, u.offer_id);
        }
    }
    
    /// <summary>
    /// Does nothing while the server is not ready, so the receipt is not recorded then. Otherwise
    /// it records the receipt before sending, so it survives a failed or thrown verify call and
    /// update retries it later.
    /// </summary>
    public void validateReceiptOnline(string receipt, string id = "", int offer_id = -1)
    {
        if (!GameServerState.Instance.ready()) return;
        // Uses the returned string because addUnverifiedReceipt may rewrite the receipt; the
        // server then sees the same text that was stored.
        receipt = addUnverifiedReceipt(receipt, id, offer_id);
        if (menu_ != null) menu_.setBlockerEnabled(true, UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("VERIFYING_PURCHASE_SERVER"));
        GameVerifyPurchase cmd = null;
		// Exceptions from building the verify command are only logged; the receipt stays recorded
		// for a later retry.
		try{
			cmd = GameServerState.Instance.verifyPurchase(receipt, "android");
		}
		catch(Exception e) {Log(e.ToString());}
        if (cmd != null)
        {
            // The offer comes from lastOfferID_, set by the latest purchase(); the offer_id
            // argument is only stored with the receipt. With no remembered offer, the best
            // matching offer for the command is applied.
            if (lastOfferID_ != -1)
            {
                Offer o = GameServerState.Instance.getCoupon(lastOfferID_);
                GameServerState.Instance.applyOffer(cmd, o);
            }
            else
            {
                Offer o = GameServerState.Instance.findBestOffer(cmd);
                GameServerState.Instance.applyOffer(cmd, o);
            }
            // The command executes only if it validates.
            if (GameServerState.Instance.isValidCommand(cmd, true))
                GameServerState.Instance.commandExecute(cmd);
        }
    }
    
    public void purchase(string id, Offer offer)
    {
        // Unknown IDs are ignored without any callback or lock change.
        PurchasableItem item = Unibiller.GetPurchasableItemById(id);
        if (item != null)
        {
            purchase(item, offer);
        }
    }
    
    public void purchase(PurchasableItem item, Offer offer)
    {
        // Returns at once while another purchase holds the lock. offer must be non-null because
        // its database ID is read.
        if (purchaseLock) return;
        purchaseLock = true;
        lastItem_ = item;
        lastOfferID_ = offer.getDatabaseID();
        // The payload from getPurchasePayload carries the player user ID along with the purchase.
        Unibiller.initiatePurchase(item, getPurchasePayload());
        if (menu_ != null) menu_.setBlockerEnabled(true, UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("VERIFYING_PURCHASE"));
    }
    
    //@description we'll roll our own user identification here since facebook, google, parse, and amazon all have their own methods
    //SOLVEDEX will use its own user identification and process it through
    public string getPurchasePayload()
    {
        JsonObjectBuilder job = GameServerState.getJsonFactory().createObjectBuilder();
        job.add("userid", GameServerState.Instance.getPlayerUserID());
        return job.build().toString();
    }
    
    /*VERIFICATION EVENTS*/
    public void onSuccessfulPurchase(string receipt, Mail mail)
    {
        // A known receipt reports its product to the menu and its record is removed and saved; an
        // unknown one reports an empty product ID.
        if (hasUnverifiedReceipt(receipt))
        {
            if (menu_ != null) menu_.onPurchaseVerified(getUnverifiedReceipt(receipt).productId);
            removeUnverifiedReceipt(receipt);
            Save();
        }
        else
        {
            if (menu_ != null) menu_.onPurchaseVerified(string.Empty);
        }
        // The reward mail is queued in both cases for collectIAP to claim.
        collectQueue.Add(mail);
        if (menu_ != null) menu_.setBlockerEnabled(false, string.Empty);
        MeditationRequestEvent.purchaseMade();
        purchaseLock = false;
    }
    
    public void onFailedPurchase(string receipt, string message)
    {
        // An already-rewarded answer means the record is no longer needed; any other failure keeps
        // or adds the record with the last item's ID and offer, so update retries it.
        if (message.CompareTo(ERROR_REWARDED) == 0)
        {
            if (hasUnverifiedReceipt(receipt))
            {
                removeUnverifiedReceipt(receipt);
                Save();
            }
        }
        else
        {
            string prod_id = (lastItem_ != null)?lastItem_.Id:string.Empty;
            int offer_id = lastOfferID_;
            addUnverifiedReceipt(receipt, prod_id, offer_id);
        }
        if (menu_ != null) menu_.setBlockerEnabled(false, string.Empty);
        purchaseLock = false;
    }
    
    /// <summary>
    /// Only on the front end: for each queued mail sent by IAP and marked autoCollect, collects
    /// every collectable diamond or coin attachment into the current island, applying the best
    /// offer.
    /// </summary>
    public void collectIAP()
    {
        if (!GameServerState.isForFrontEnd || collectQueue.Count == 0) 
            return;
        
        bool atLeastOneSuccess = false;
        foreach (Mail m in collectQueue)
        {
            if (m.senderId.CompareTo("IAP") == 0 && m.autoCollect)
            {
                foreach (KeyValuePair<string, Attachment>kv in m.attachments)
                {
                    if (m.canCollectAttachment(kv.Key) && 
                        (kv.Value.dbId == GameServerState.DiamondsID() || kv.Value.dbId == GameServerState.CoinsID()))
                    {
                        GameMailCollect cmd = GameServerState.Instance.collectMailItem(m.id, kv.Key, 0, -1, -1, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), false);
                        
                        Offer offer = GameServerState.Instance.findBestOffer(cmd);
                        GameServerState.Instance.applyOffer(cmd, offer);
                        offer = null;
                        ServerCommand.ValidationCode valid;
                        // INVALID_LOCATION and INVALID_ISLAND are treated like OK and the command
                        // still executes; any other code shows ERROR_ plus the code name and plays
                        // the error sound.
                        if ((valid = GameServerState.Instance.commandValidate(cmd)) != ServerCommand.ValidationCode.OK &&
                            valid != ServerCommand.ValidationCode.INVALID_LOCATION &&
                            valid != ServerCommand.ValidationCode.INVALID_ISLAND)
                        {
                            UIManager.Instance.DisplayNotification("ERROR_" + valid.ToString());
                            
                            AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundError, AudioManager.SoundContext.ANY);
                        }
                        else
                        {
                            GameServerState.Instance.commandExecute(cmd);
                            atLeastOneSuccess = true;
                        }
                    }
                }
            }
        }
        // The queue is emptied whatever the outcome, so a failed attachment is not retried from
        // it; the UI syncs once if anything was collected.
        collectQueue.Clear();
        if (atLeastOneSuccess)
            GameStateManager.Instance.SyncUI();
    }
    
    /*
     * Helper Functions
     */  
    public string addUnverifiedReceipt(string receipt, string id = "", int offer_id = -1)
    {
        // For a receipt containing "fake" without "productID", while an item is remembered: drops
        // the last two characters and appends currency (coins ID when the item ID contains "coin",
        // else diamonds), amount, productID and a transactionID from the current time's hash plus
        // the item ID. A 20-character receipt keeps its first 18.
        if (lastItem_ != null && receipt.Contains("fake") && !receipt.Contains("productID"))
        {
            receipt = receipt.Substring(0, receipt.Length - 2)+",\"currency\":" + (lastItem_.Id.Contains("coin")?GameServerState.CoinsID():GameServerState.DiamondsID()) + ",\"amount\":" + lastItem_.amount + ",\"productID\":\"" + lastItem_.Id + "\",\"transactionID\":\"" + DateTime.Now.GetHashCode() + lastItem_.Id + "\"}";
        }
        // Duplicates are not added; a new record is stamped with the current time and saved
        // immediately. The possibly rewritten receipt is returned.
        if (!hasUnverifiedReceipt(receipt))
        {
            unverified_receipts.Add(new UnverifiedReceipt(receipt,id, offer_id, DateTime.Now));
            Save();
        }
        return receipt;
    }
    

    /*
     * End Helper Functions 
     */  
    
    
    public class UnverifiedReceipt
    {
        /// <summary>
        /// Fields of one pending receipt; offer_id -1 means no offer.
        /// </summary>
        public string receipt, productId;
        public DateTime time;
        public int offer_id = -1;
        
        /// <summary>
        /// Short JSON keys shared by toJson and LoadFromJson; the two must agree for saved receipts
        /// to reload.
        /// </summary>
        string RECEIPT_KEY = "r", PRODUCT_ID_KEY = "p_id", OFFER_ID_KEY = "o_id", TIME_PURCHASED_KEY = "t";
        public UnverifiedReceipt(string r, string pid, int oid, DateTime t)
        {
            receipt = r;
            productId = pid;
            offer_id = oid;
            time = t;
        }
        
        public UnverifiedReceipt (JsonObject json)
        {
            LoadFromJson(json);
        }
        
        public JsonObject toJson()
        {
            JsonObjectBuilder job = GameServerState.getJsonFactory().createObjectBuilder();
            job.add(RECEIPT_KEY, receipt);
            job.add(PRODUCT_ID_KEY, productId);
            job.add(OFFER_ID_KEY, offer_id);
            // The DateTime is stored as its ToBinary value in string form and restored with
            // FromBinary, which keeps its kind as well as its ticks.
            job.add(TIME_PURCHASED_KEY, time.ToBinary().ToString());
            return job.build();
        }
        
        /// <summary>
        /// Missing keys leave fields at their defaults: offer_id stays -1, time stays
        /// DateTime.MinValue, and a null receipt is later removed by cleanUnverifiedReceipts.
        /// </summary>
        public void LoadFromJson(JsonObject json)
        {
            if (json.containsKey(RECEIPT_KEY)) receipt = json.getString(RECEIPT_KEY);
            if (json.containsKey(PRODUCT_ID_KEY)) productId = json.getString(PRODUCT_ID_KEY);
            if (json.containsKey(OFFER_ID_KEY)) offer_id = json.getInt(OFFER_ID_KEY);
            if (json.containsKey(TIME_PURCHASED_KEY)) time = DateTime.FromBinary(Convert.ToInt64(json.getString(TIME_PURCHASED_KEY)));
        }
        
    }
    
    /// <summary>
    /// Returns null until Unibill initialised successfully. With a filter, keeps items whose Id
    /// contains the lowercased filter; the Id is not lowercased, so "Coin" matches an Id containing
    /// "coin" but not "COIN".
    /// </summary>
    public PurchasableItem[] getItems(string filter = "")
    {
        if (!successInit) return null;
        PurchasableItem[] items = Unibiller.AllPurchasableItems;
        if (filter == string.Empty) return items;
        List<PurchasableItem> filtered = new List<PurchasableItem>();
        for (int i=0; i < items.Length; i++)
        {
            if (items[i].Id.Contains(filter.ToLowerInvariant())) filtered.Add(items[i]);
        }
        return filtered.ToArray();
    }
}
