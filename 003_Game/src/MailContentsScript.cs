/*
 * Shows one mail in the mailbox: it fills the sender, subject and message labels, builds the
 * attachment row from a pool of entries, and switches between a message tab and an attachments
 * tab. Selecting an attachment validates a collect command against the server state and then takes
 * one of two paths. Inventory items are collected at once. Placeable items set the selected
 * attachment and raise PlaceAttachment, or offer a move to another island first. activeMail,
 * selectedAttachmentId, selectedAttachment and collectMailItemOffer carry state between the
 * selection, placement and collection calls. Back clears that state.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MailSystem;
using Game;
using System.Linq;
using Game.Shared.Command;
using Prime31.TransitionKit;

public class MailContentsScript : MonoBehaviour, IAndroidBackHandleable {

	public delegate void BackButtonPressedDelegate ();

	public delegate void DestroyMailDelegate (Mail mailData);
	
	public delegate void PlaceAttachmentDelegate (Mail mailData, Attachment attachment);

	public delegate void UpdateEntryDelegate (Mail mailData);
	
	public event BackButtonPressedDelegate BackButtonPressed;

	public event DestroyMailDelegate DestroyMail;
	
	public event PlaceAttachmentDelegate PlaceAttachment;

	public event UpdateEntryDelegate UpdateEntry;
	
	public GameObject attachmentEntryPrefab;

	public UIPanel clippingPanel;

	public UILabel senderLabel;
	
	public UILabel subjectLabel;
	
	public UILabel messageLabel;

	public UIGrid attachmentGrid;

	public PlayerPortrait playerPortrait;

	public PortraitStatic adminPortrait;
	
	public GameObject messageTab;

	public GameObject attachmentsTab;

	public TweenPosition tabHighlight;

	public GameObject messageWidget;

	public GameObject attachmentsWidget;
	
	public GameObject attachmentsNotify;

	public GameObject contentWidget;
	
	public GameObject entityPool;

	public UIButton trashButton;

	private Mail activeMail;
	
	private string selectedAttachmentId = string.Empty;

	private MailBoxAttachmentEntry selectedAttachment;
	
	private Game.Shared.Offer collectMailItemOffer;

	private static IslandTransition.OnTransitionCompleteDelegate acd;
	
	/* IEnumerator PopulateAttachments
	 * @param Dictionary<string, Attachment> attachments - attachment IDs and attachment info.
	 * @return N/A - Coroutines never return, they yield.
	 * 
	 * Generate all attachment entries necessary to display the provided attachment data in this message.
	 */
	private IEnumerator PopulateAttachments (IEnumerable<KeyValuePair<string, Attachment>> attachments) {
		// Runs before the first yield, so it executes synchronously inside DisplayMessage while
		// attachmentsWidget is still active; GetComponentInChildren skips inactive objects by
		// default.
		UIScrollView scrollView = attachmentsWidget.GetComponentInChildren<UIScrollView>();
		scrollView.ResetPosition();
		// DismissEntry reparents the entry to the pool, so child 0 is always the next one left and
		// the loop ends when the grid is empty.
		while (attachmentGrid.transform.childCount > 0) {
			DismissEntry(attachmentGrid.GetChild(0).GetComponent<MailBoxAttachmentEntry>());
		}

		// Building entries is time-sliced: after 16 ms of work the coroutine yields to the next
		// frame and restarts the clock.
		var startTime = System.DateTime.Now;

		foreach (KeyValuePair<string, Attachment> attachment in attachments) {
			MailBoxAttachmentEntry attachmentEntry = RetrieveEntry();
			attachmentEntry.transform.parent = attachmentGrid.transform;
			attachmentEntry.Init(attachment.Key, attachment.Value);
			attachmentEntry.GetComponent<UIDragScrollView>().scrollView = scrollView;
			// Pooled entries may already carry this handler from an earlier mail, so removing it
			// first keeps it from being subscribed twice.
			attachmentEntry.AttachmentSelected -= MailBoxAttachmentEntry_AttachmentSelected;
			attachmentEntry.AttachmentSelected += MailBoxAttachmentEntry_AttachmentSelected;

			if ((System.DateTime.Now - startTime).TotalMilliseconds >= 16f) {
				yield return null;
				startTime = System.DateTime.Now;
			}
		}
		
		// Runs after every entry exists, so the badge and tab states reflect the whole list.
		checkAttachmentNotifcation();
		
		// Total row width: for example, 5 entries with a cellWidth of 100 give 500.
		float numDropped = attachmentGrid.GetChildList().Count * attachmentGrid.cellWidth;
		
		// Compared with a panel width of 400, 500 is wider, so content pivots left and scrolls
		// from the first entry; narrower rows are centred.
		if (numDropped > scrollView.panel.width) {
			scrollView.contentPivot = UIWidget.Pivot.Left;
		}
		else {
			scrollView.contentPivot = UIWidget.Pivot.Center;
		}

		attachmentGrid.Reposition();
		scrollView.ResetPosition();
	}

	/// <summary>
	/// Sets the attachments badge, tab buttons and tab label from the entries currently in the
	/// grid. With no entries, allCollected stays false: the badge is hidden, both tabs are disabled
	/// and the label stays fully opaque.
	/// </summary>
	private void checkAttachmentNotifcation () {
		attachmentsNotify.SetActive(false);

		bool allCollected = false;

		if (attachmentGrid.transform.childCount > 0) {
			allCollected = true;
			for (int i = 0; i < attachmentGrid.transform.childCount; i++) {
					if (!attachmentGrid.GetChild(i).GetComponent<MailBoxAttachmentEntry>().Attachment.allCollected) {
					allCollected = false;
					break;
				}
			}

			attachmentsNotify.SetActive(!allCollected);
		}

		// Both tab buttons are disabled together when there are no attachments, so the view stays
		// on the message tab.
		bool hasAttachments = attachmentGrid.transform.childCount > 0;

		attachmentsTab.GetComponent<UIButton>().isEnabled = hasAttachments;
		messageTab.GetComponent<UIButton>().isEnabled = hasAttachments;

		// The label is dimmed to half alpha once every attachment is fully collected.
		UILabel attachmentsTabLabel = attachmentsWidget.GetComponentInChildren<UILabel>();
		if (attachmentsTabLabel != null) {
			attachmentsTabLabel.alpha = allCollected ? 0.5f : 1f;
		}
	}
	
	/// <summary>
	/// The handler first runs a validation-only collect command for the chosen attachment at the
	/// current island, with no grid position. It then branches on the item's entity type.
	/// </summary>
	private void MailBoxAttachmentEntry_AttachmentSelected (MailBoxAttachmentEntry entry) {
		EntityStatic boughtEntityItem = GameServerState.Instance.getStaticData().getItemByID(entry.Attachment.dbId);
		
		Game.Shared.Command.GameMailCollect gameMailCollect = GameServerState.Instance.collectMailItem(activeMail.id, entry.AttachmentID, 0, -1, -1, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), false);
		// The offer found here is kept in collectMailItemOffer, so collectAttachment reuses it
		// instead of searching again; collectAttachment then clears it.
		collectMailItemOffer = GameServerState.Instance.findBestOffer(gameMailCollect);
		GameServerState.Instance.applyOffer(gameMailCollect, collectMailItemOffer);

		ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(gameMailCollect);
		// An insufficient level shows the required level from static data in place of
		// {REQUIRED_LEVEL}, and nothing is collected.
		if (validationCode == ServerCommand.ValidationCode.INSUFFICIENT_LEVEL) {
			string notification = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("ERROR_INSUFFICIENT_LEVEL");
			notification = Regex.Replace(notification, "{REQUIRED_LEVEL}", boughtEntityItem.getLevel().ToString());
			UIManager.Instance.DisplayNotification(notification);
			AudioManager.PlaySound(AllData.Instance.MenuData.SoundError);
			return;
		} else if (validationCode != ServerCommand.ValidationCode.VALID && 
		           validationCode != ServerCommand.ValidationCode.INVALID_LOCATION &&
		           validationCode != ServerCommand.ValidationCode.INVALID_ISLAND) {
			// INVALID_LOCATION and INVALID_ISLAND are let through above, because no grid spot has
			// been chosen yet and the island case is handled below. Any other failure is shown by
			// its code name.
			UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
			AudioManager.PlaySound(AllData.Instance.MenuData.SoundError);
			return;
		}
		
		switch (boughtEntityItem.getType()) {
		case Game.Shared.EntityType.GENERIC:
		case Game.Shared.EntityType.RECIPE:
			Debug.Log("Collecting item to inventory.");
			// The collected count is read before and after collection to get how many were gained.
			// For example, 2 before and 5 after gives an InventoryEntity of 3 for the HUD.
			int numCollected = entry.Attachment.numCollected;
			selectedAttachmentId = entry.AttachmentID;
			selectedAttachment = entry;
			// Passing null takes the inventory path in collectAttachment, which depends on
			// selectedAttachmentId and selectedAttachment being set just above.
			collectAttachment(null);
			int newCount = entry.Attachment.numCollected;
			Game.InventoryEntity collectedItem = new Game.InventoryEntity(entry.Attachment.dbId, (newCount - numCollected));
			UIManager.Instance.hud.ItemGained(entry.gameObject, collectedItem);
			entry.Refresh();
			break;
		case Game.Shared.EntityType.MONSTER:
		case Game.Shared.EntityType.STRUCTURE:
		case Game.Shared.EntityType.DECORATION:
			// INVALID_LOCATION is accepted because the placement position is only picked after
			// PlaceAttachment is raised.
			if (validationCode == ServerCommand.ValidationCode.VALID || validationCode == ServerCommand.ValidationCode.INVALID_LOCATION) {
				Debug.Log("Collecting item to grid.");
				if (PlaceAttachment != null) {
					selectedAttachmentId = entry.AttachmentID;
					selectedAttachment = entry;
					PlaceAttachment(activeMail, entry.Attachment);
				}
			} else if (validationCode == ServerCommand.ValidationCode.INVALID_ISLAND) {
				string notification = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_GIFT_WRONG_ISLAND");
				Regex placeHolderRegex = new Regex("{ISLAND_NAME}");
				notification = placeHolderRegex.Replace(notification, UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(GameServerState.Instance.getStaticData().island(entry.Attachment.islandId).getIslandName()));
				var confirmationOBJECT = UIManager.Instance.DisplayConfirmation(notification);
				var cs = confirmationOBJECT.GetComponent<ConfirmationScript>();
				cs.ConfirmationSubmitted += PlaceOnIsland_ConfirmationSubmitted;
				selectedAttachment = entry;
				selectedAttachmentId = entry.AttachmentID;
			}
			break;
		default:
			Debug.Log("Don't know how to handle collection of: " + boughtEntityItem.getName());
			break;
		}
	}

	/// <summary>
	/// Takes the first pooled entry if one exists, otherwise instantiates the prefab under the
	/// pool. The caller must reparent it, or the next call returns the same entry.
	/// </summary>
	private MailBoxAttachmentEntry RetrieveEntry () {
		MailBoxAttachmentEntry entry = null;
		
		if (entityPool.transform.childCount > 0) {
			entry = entityPool.transform.GetChild(0).GetComponent<MailBoxAttachmentEntry>();
		}
		else {
			entry = NGUITools.AddChild(entityPool, attachmentEntryPrefab).GetComponent<MailBoxAttachmentEntry>();
		}
		
		return entry;
	}
	
	/// <summary>
	/// Entries go back to the pool by reparenting only; their handlers and data stay until the
	/// entry is reused.
	/// </summary>
	private void DismissEntry (MailBoxAttachmentEntry entry) {
		entry.gameObject.transform.parent = entityPool.transform;
	}
	
	/// <summary>
	/// Delete confirmation: on yes the mail is destroyed and the view closed. The handler
	/// unsubscribes itself either way, so each dialog fires it once.
	/// </summary>
	private void ConfirmationScript_ConfirmationSubmitted (object sender, ConfirmationScript.ConfirmationEventArgs args) {
		if (args.confirmed) {
			DestroyMessage();
		}
		(sender as ConfirmationScript).ConfirmationSubmitted -= ConfirmationScript_ConfirmationSubmitted;
	}

	/// <summary>
	/// On confirmation, the handler adds the target island to the player if it is missing. It then
	/// transitions there and starts gift placement while the screen is obscured.
	/// </summary>
	private void PlaceOnIsland_ConfirmationSubmitted (object sender, ConfirmationScript.ConfirmationEventArgs args) {
		if (args.confirmed) {
			IslandStatic island = GameServerState.Instance.getStaticData().island(selectedAttachment.Attachment.islandId);
			Debug.Log("Goto island: " + island.getIslandName());
			// Already on the attachment's island: the handler returns without any transition or
			// placement.
			if (GameStateManager.Instance.GetCurrentIsland().getDatabaseID() == island.getDatabaseID()) {
				return;
			}
			else if (!GameServerState.Instance.hasIsland(island.getDatabaseID()))
			{
				// Uses the same offer, validate and execute sequence as the other commands here;
				// the island is added only when validation returns VALID.
				var addIsland = GameServerState.Instance.addIsland(island.getDatabaseID());
				var addIslandOffer = GameServerState.Instance.findBestOffer(addIsland);
				GameServerState.Instance.applyOffer(addIsland, addIslandOffer);
				var addIslandValidation = GameServerState.Instance.commandValidate(addIsland);
                if (addIslandValidation == ServerCommand.ValidationCode.VALID)
                    GameServerState.Instance.commandExecute(addIsland);
			}

			// These arguments are captured before the transition, so placement uses this mail and
			// attachment even after the screen changes.
			HUDScript.GiftPlacementArgs placementArgs = new HUDScript.GiftPlacementArgs();
			placementArgs.Mail = activeMail;
			placementArgs.Attachment = selectedAttachment.Attachment;
            placementArgs.IslandId = selectedAttachment.Attachment.islandId;
			placementArgs.AttachmentId = selectedAttachmentId;

			// Input is disabled from the moment the screen is obscured until the transition
			// completes.
			var transition = new IslandTransition
			{
				OnScreenObscured = () =>
				{
					GameStateManager.Instance.SetInputEnabled(false);
                    UIManager.Instance.hud.BeginPlaceGiftOnIsland(placementArgs);
				},
				OnTransitionComplete = () =>
				{
					GameStateManager.Instance.SetInputEnabled(true);
				},
			};
			
			TransitionKit.instance.transitionWithDelegate(transition);
		}
	}
	
	/// <summary>
	/// Raises PlaceAttachment without a null check, then unsubscribes itself from
	/// IslandLoadComplete.
	/// </summary>
	private void PlaceOnIsland_IslandLoadComplete () {
		PlaceAttachment(activeMail, selectedAttachment.Attachment);
		GameStateManager.Instance.IslandLoadComplete -= PlaceOnIsland_IslandLoadComplete;
	}
	
	
/** PUBLIC FUNCTIONS **/
	
	public bool DisplayMessage (Mail mailData) {
		// Registers for the Android back button unless a player is set whose tutorial is not
		// complete; Back unregisters under the same condition. The method returns true only the
		// first time a mail is viewed, and marks it viewed.
		if (!GameServerState.Instance.playerIsSet || (GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete()))
		{
			AndroidInputRouter.Instance.Register(this);
		}
		
		bool firstView = false;
		if (!mailData.viewed) {
			mailData.viewed = true;
			firstView = true;
		}

		activeMail = mailData;
		playerPortrait.SetImage(mailData.senderImage);
		senderLabel.text = mailData.senderName + "";
		string subjectString = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(mailData.subject);
		Regex subjectRegex = new Regex("{SUBJECT}");
		subjectLabel.text = subjectRegex.Replace(UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_MAIL_SUBJECT"), subjectString);
		string messageString = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(mailData.message);
		messageLabel.text = messageString;

		GetComponent<UIPanel>().alpha = 1f;
		// The widget is activated just long enough for the coroutine's synchronous start to find
		// its scroll view, then hidden again so the message tab shows first.
		attachmentsWidget.SetActive(true);
		StartCoroutine(PopulateAttachments(mailData.attachments));
		attachmentsWidget.SetActive(false);

		// Deleting is allowed only when every attachment has been collected; collectAttachment
		// updates this after each collection.
		trashButton.isEnabled = mailData.allAttachmentsCollected();

		ShowMessage();

		return firstView;
	}

	/// <summary>
	/// Does nothing if the message tab is already showing. Otherwise it swaps widgets, slides the
	/// highlight from where it is now to the tab, and points the content drag area at this tab's
	/// scroll view.
	/// </summary>
	public void ShowMessage () {
		if (!messageWidget.activeSelf) {
			attachmentsWidget.SetActive(false);
			messageWidget.SetActive(true);

			tabHighlight.SetStartToCurrentValue();
			tabHighlight.to = messageTab.transform.localPosition;
			tabHighlight.ResetToBeginning();
			tabHighlight.PlayForward();

			contentWidget.GetComponent<UIDragScrollView>().scrollView = messageWidget.GetComponentInChildren<UIScrollView>();
		}
	}

	/// <summary>
	/// Mirror of ShowMessage for the attachments tab.
	/// </summary>
	public void ShowAttachments () {
		if (!attachmentsWidget.activeSelf) {
			messageWidget.SetActive(false);
			attachmentsWidget.SetActive(true);

			tabHighlight.SetStartToCurrentValue();
			tabHighlight.to = attachmentsTab.transform.localPosition;
			tabHighlight.ResetToBeginning();
			tabHighlight.PlayForward();

			contentWidget.GetComponent<UIDragScrollView>().scrollView = attachmentsWidget.GetComponentInChildren<UIScrollView>();
		}
	}
	
	/// <summary>
	/// Opens a confirmation dialog; deletion happens only in
	/// ConfirmationScript_ConfirmationSubmitted if the user confirms.
	/// </summary>
	public void ShowDeleteConfirmation () {
		string notification = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("CONFIRMATION_DELETE_MAIL");
		GameObject confirmationObject = UIManager.Instance.DisplayConfirmation(notification);
		ConfirmationScript confirmation = confirmationObject.GetComponent<ConfirmationScript>();
		confirmation.ConfirmationSubmitted += ConfirmationScript_ConfirmationSubmitted;
	}
	
	/// <summary>
	/// Raises DestroyMail with the current mail before Back clears activeMail.
	/// </summary>
	public void DestroyMessage () {
		if (DestroyMail != null) {
			DestroyMail(activeMail);
		}
		Back();
	}

	/// <summary>
	/// Listeners are told first, then entry handlers are removed and the selection state cleared. A
	/// later collectAttachment call therefore does nothing until DisplayMessage runs again.
	/// </summary>
	public void Back () {
		if (BackButtonPressed != null) {
			BackButtonPressed();
		}

		// Cleanup handlers so we don't leak stuff.
		for (int i = 0; i < attachmentGrid.transform.childCount; i++) {
			// The entries stay in the grid; only the subscription is dropped here, and
			// PopulateAttachments re-adds it when they are reused.
			MailBoxAttachmentEntry attachment = attachmentGrid.transform.GetChild(i).GetComponent<MailBoxAttachmentEntry>();
			attachment.AttachmentSelected -= MailBoxAttachmentEntry_AttachmentSelected;
		}

		activeMail = null;
		selectedAttachment = null;
		selectedAttachmentId = string.Empty;
		
		if (!GameServerState.Instance.playerIsSet || (GameServerState.Instance.playerIsSet && GameServerState.Instance.getPlayerTutorialComplete()))
		{
			AndroidInputRouter.Instance.Unregister(this);
		}
	}

	/// <summary>
	/// Executes collection of the selected attachment. With args it collects to the given grid
	/// chunk, cell, island and flip; with null it collects to the inventory. It returns false only
	/// on a validation failure. It returns true on success, and also when no attachment is selected
	/// or no mail is active, in which case nothing runs.
	/// </summary>
	public bool collectAttachment (Grid.ObjectPlacementArgs args) {
		if (selectedAttachmentId != string.Empty && activeMail != null) {
			Game.Shared.Command.GameMailCollect gameMailCollect;
			if (args != null) {
				gameMailCollect = GameServerState.Instance.collectMailItem(activeMail.id, selectedAttachmentId, args.Chunk.chunkId, args.GridX, args.GridY, GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), args.Flipped);
			} else {
				gameMailCollect = GameServerState.Instance.collectMailItem(activeMail.id, selectedAttachmentId, -1, 0, 0, 0, false);
			}
			
			// Reuses the offer stored by the selection handler if present; it is cleared right
			// after, so each offer applies to one collection only.
			if (collectMailItemOffer == null) {
				collectMailItemOffer = GameServerState.Instance.findBestOffer(gameMailCollect);
			}
			
			GameServerState.Instance.applyOffer(gameMailCollect, collectMailItemOffer);
			collectMailItemOffer = null;
			ServerCommand.ValidationCode validationCode = GameServerState.Instance.commandValidate(gameMailCollect);
			
			// INVALID_LOCATION still passes, as in the selection handler.
			if (validationCode != ServerCommand.ValidationCode.VALID && validationCode != ServerCommand.ValidationCode.INVALID_LOCATION) {
				// Missing beds: if the castle is at its max level a plain notification is shown,
				// otherwise the insufficient-beds menu is pushed and initialised.
				if (validationCode == ServerCommand.ValidationCode.INSUFFICIENT_BEDS) {
					var grid = (Grid)GameObject.FindObjectOfType(typeof(Grid));
					if (grid.Castle != null && ((Structure)grid.Castle.InstanceItem).getLevel() == ((StructureStatic)grid.Castle.EntityStatic).maxLevel) {
						UIManager.Instance.DisplayNotification("ERROR_NO_BEDS_CASTLE_MAX_LEVEL");
					} else {
						UIManager.Instance.PushMenu("menu_insufficient_beds", UIManager.Instance.frontPopupRoot);
						InsufficientBedsMenuScript menu = UIManager.Instance.TopMenu().GetComponent<InsufficientBedsMenuScript>();
						menu.Init();
					}
				} else {
					UIManager.Instance.DisplayNotification("ERROR_" + validationCode.ToString());
				}
				AudioManager.PlaySound(AllData.Instance.MenuData.SoundError);
				return false;
			}
			
			// The rewards are computed before execution so the first one can be checked against
			// the piggybank hammer.
			IList<Game.InventoryEntity> rewards = gameMailCollect.reward(GameServerState.Instance.getActivePlayer());
			
			// HAMMER CHECK
			if ((GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankHammer() != null) && (rewards.Count > 0) && 
			    rewards[0].getDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankHammer().getDatabaseID()) {
				// When the first reward is the hammer, the collection is not executed here.
				// Instead all menus are closed and the mail and attachment ids are handed to the
				// found piggybank, which is then selected.
				UIPiggybank newUIPiggybank = TutorialBase.FindUIGameEntity(null, new Game.Shared.EntityStaticDbRef(1051).Object) as UIPiggybank;
				
				if (newUIPiggybank != null) {
					UIManager.Instance.PopAll();
					newUIPiggybank.Grid.DeselectEntity();
					newUIPiggybank.collectMailId = activeMail.id;
					newUIPiggybank.collectAttachmentId = selectedAttachmentId;
					newUIPiggybank.Grid.SelectedEntity = newUIPiggybank;
					newUIPiggybank.Select();
				}
			} else {
				// specialExecute returns the created world entity. For grid placement it becomes
				// the placed entity's instance item.
				Game.WorldEntity rewardsWorldEntity = GameServerState.Instance.specialExecute(gameMailCollect);
				
				if (args != null) {
					args.Ent.InstanceItem = rewardsWorldEntity;
				}
				selectedAttachment.Refresh();
				
				checkAttachmentNotifcation();

				if (UpdateEntry != null) {
					UpdateEntry(activeMail);
				}
				
				trashButton.isEnabled = activeMail.allAttachmentsCollected();
				
				// A collected monster triggers a favourites refresh, run only if that command
				// validates.
				if (rewardsWorldEntity.getStaticData().getType() == Game.Shared.EntityType.MONSTER) {
					// Check that this monster is favourite or not
					var refreshFavorite = GameServerState.Instance.refreshFavorites(0);
					var refreshFavoriteOffer = GameServerState.Instance.findBestOffer(refreshFavorite);
					GameServerState.Instance.applyOffer(refreshFavorite, refreshFavoriteOffer);
					var refreshFavoriteValidation = GameServerState.Instance.commandValidate(refreshFavorite);
                    if (refreshFavoriteValidation == ServerCommand.ValidationCode.VALID)
                        GameServerState.Instance.commandExecute(refreshFavorite);
				}
			}
		}
		return true;
	}

	public bool CanHandlePress () {
		return true;
	}

	public void AndroidBackPressed () {
		Back();
	}
}
