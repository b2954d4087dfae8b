/*
 * Mailbox menu that switches between a list of mail and the contents of one message. Init sends a
 * refresh-mailbox command through the game server state's offer, validate and execute sequence,
 * then waits for mailboxUpdated before filling the list. If the server is disabled or the command
 * is invalid, the menu pops instead. An attachment is placed on the island grid as a moving entity
 * while the menu hides, and the grid's placement submission decides whether the attachment is
 * collected. Pop unsubscribes the child events and, if any viewed message reported a change, sends
 * one mail-view update command.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MailSystem;
using DLC;
using System;
using Game;
using Game.Shared;
using Game.Shared.Command;

public class MailboxMenuScript : MenuScript
{
	public MailListScript mailList;
	public MailContentsScript mailContents;
    public bool updateMailViewed = false;

    public string deepLinkedMail = null;

	protected override void Start ()
	{
		base.Start();

		mailList.MessageSelected += MailListScript_MessageSelected;
		mailContents.BackButtonPressed += MailContentsScript_BackButtonPressed;
		mailContents.DestroyMail += MailContentsScript_DestroyMail;
		mailContents.PlaceAttachment += MailContentsScript_PlaceAttachment;
		mailContents.UpdateEntry += MailContentsScript_UpdateEntry;
	}

	protected override void Awake ()
	{
		base.Awake();

		// Clicking the first UIFader found among the children closes the menu through CloseMenu.
		UIFader fader = GetComponentsInChildren<UIFader>()[0];
		
		if (fader != null) {
			fader.faderClicked += MailContentsScript_FaderClicked;
		}
	}

	private void MailListScript_MessageSelected(Mail mailData, bool viewAttachment)
	{
		ViewMessage(mailData, viewAttachment);
	}

	private void MailContentsScript_BackButtonPressed()
	{
		mailContents.gameObject.SetActive(false);
		mailContents.GetComponent<UIPanel>().alpha = 0;
		mailList.gameObject.SetActive(true);
	}

	private void MailContentsScript_DestroyMail(Mail mailData)
	{
        // Deletion uses the same command sequence as the rest of the menu: build the command, find
        // and apply the best offer, then execute only if the command validates. The list entry is
        // removed only after a valid execute.
        GameMailDelete command = GameServerState.Instance.deleteMailItem(mailData.id);
        Offer offer = GameServerState.Instance.findBestOffer(command, false);
        GameServerState.Instance.applyOffer(command, offer);
        if (GameServerState.Instance.isValidCommand(command, false))
        {
            GameServerState.Instance.commandExecute(command);
            mailList.DeleteMessage(mailData);
        }
    }
	
	private void MailContentsScript_UpdateEntry(Mail mailData)
	{
		mailList.UpdateMessage(mailData);
	}

	private void MailContentsScript_PlaceAttachment(Mail mailData, Attachment attachment)
	{
        // Looks up the attachment's static item by its dbId; if the id is unknown, nothing is
        // placed.
        EntityStatic attachmentItem = GameServerState.Instance.getStaticData().getItemByID(attachment.dbId);
		
		if (attachmentItem != null) {
			Grid grid = target.Grid;
			
			GridChunk chunk;
            int col;
            int row;
            float worldX;
            float worldZ;

            // Maps the screen centre to a grid chunk and cell; the null check below handles the
            // case where no chunk lies under the centre.
            grid.ScreenPointToGrid(new Vector3 ( Screen.width / 2, Screen.height / 2, 0 ), out chunk, out col, out row, out worldX, out worldZ, true);
            
            
            
			if (chunk != null) {
				StartCoroutine(
                    target.Grid.CreateEntityAtAsync(
                        attachmentItem, 
                        chunk, 
                        col, 
                        row, 
                        true, true, 
                    delegate(UIGameEntity x) {
                        // Once the entity exists, it starts moving so the player can position it.
                        // The menu hides, and ConfirmAttachmentPlacement waits on the grid's
                        // submission event.
                        UIManager.Instance.hud.contextbar_.Enable();
                        x.StartMoving();
						x.Show();
						
						target.Grid.ObjectPlacementSubmission += ConfirmAttachmentPlacement;
						
						Hide();
				    }));
				

			} else {
				GridChunk closestChunk = null;
				
				// Fallback when the screen centre misses every chunk: raycast from the viewport
				// centre against the "Camera Mesh" layer, then choose an unlocked chunk near the
				// hit point.
				Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f));
				RaycastHit hit;
				Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("Camera Mesh"));
				if (hit.collider != null) {
					Vector3 hitPoint = hit.point;											
					
					// The first unlocked chunk is taken whatever its size. A later unlocked chunk
					// replaces it only if both its dimensions exceed 5 and its centre is nearer
					// the hit, so a 3x3 chunk found first is kept unless a nearer 6x6 one exists.
					for(int i=0; i<grid.chunks.Length; i++) {
						// First check if it is even unlocked
						if (GameServerState.Instance.IsGridUnlocked(GameStateManager.Instance.GetCurrentIsland().getDatabaseID(), grid.chunks[i].GridData.gridId)) {
							// Chunk has to have some real space
							if (closestChunk == null) {
								closestChunk = grid.chunks[i];
							} else if (grid.chunks[i].gridWidth > 5 && grid.chunks[i].gridHeight > 5) {
								float currentDistance = Vector3.Distance(hitPoint, closestChunk.transform.position);
								float distance = Vector3.Distance(hitPoint, grid.chunks[i].transform.position);
								
								if (distance < currentDistance) {
									closestChunk = grid.chunks[i];
								}
							}
						}
					}
					
					// With no unlocked chunk, nothing is placed and the menu stays visible.
					if (closestChunk == null) {
						return;
					}
					
					StartCoroutine(
                        grid.CreateEntityAtAsync(
                            attachmentItem, 
                            closestChunk, 
                            Mathf.RoundToInt(closestChunk.gridWidth / 2f), 
                            Mathf.RoundToInt(closestChunk.gridHeight / 2f), 
                            true, true,
						delegate(UIGameEntity x) {
                            UIManager.Instance.hud.contextbar_.Enable();
                            x.StartMoving();
							x.Show();
							
							target.Grid.ObjectPlacementSubmission += ConfirmAttachmentPlacement;
							
							Hide();
							
							// The camera also moves to the new entity, at a zoom halfway between
							// minZoom and maxZoom, because the chosen chunk may lie away from the
							// screen centre.
							CameraScroller cameraScroller = Camera.main.GetComponent<CameraScroller>();
							cameraScroller.FocusOn(x.transform.position, (cameraScroller.minZoom + cameraScroller.maxZoom)/2f, 1.0f);
					    }));
				}
			}
		}
	}
	
	/// <summary>
	/// Handles the grid's placement submission. A confirmed placement is kept only if
	/// mailContents.collectAttachment accepts it, and the menu then reappears a second later. A
	/// refused or cancelled placement is cancelled and the menu shows at once. In every case the
	/// handler unsubscribes itself, so it runs once per placement.
	/// </summary>
	private void ConfirmAttachmentPlacement(Grid.ObjectPlacementArgs args)
	{
		if (args.Confirmed) {
			if (mailContents.collectAttachment(args)) {
				target.Grid.PlaceGameEntity();
				
				// The delayed Show runs as a coroutine on target, not on this menu, because this
				// menu's GameObject is inactive after Hide and could not host a coroutine.
				target.StartCoroutine(delayShow());
			} else {
				// Cancel it
				target.Grid.CancelPlaceGameEntity();
				Show();
			}
		} else {
			target.Grid.CancelPlaceGameEntity();
			Show();
		}

		target.Grid.SelectedEntity = target;
		target.Grid.ObjectPlacementSubmission -= ConfirmAttachmentPlacement;
        UIManager.Instance.hud.contextbar_.Disable();
    }

	private IEnumerator delayShow()
	{
		yield return new WaitForSeconds(1.0f);
		
		Show();
	}

	private void ViewMessage(Mail mailData, bool viewAttachment)
	{
		mailList.gameObject.SetActive(false);
		mailContents.gameObject.SetActive(true);
		
		// The |= keeps the flag true once any displayed message reports a change, so Pop sends one
		// view update covering all of them.
		updateMailViewed |= mailContents.DisplayMessage(mailData);
		if (viewAttachment) {
			mailContents.ShowAttachments();
		}
	}

	/// <summary>
	/// Builds size placeholder Mail objects through CreateFakeMail, using indices 0 to size-1.
	/// </summary>
	private List<Mail> CreateFakeMailList(int size)
	{
		List<Mail> list = new List<Mail>();
		
		for (int i=0; i<size; i++) {
			Mail mail = CreateFakeMail(i);
			list.Add(mail);
		}
		
		return list;
	}
	
	private Mail CreateFakeMail(int index)
	{
		// Fills the JSON fields a Mail is built from, with zero start and end times and nothing
		// collected.
		javax.json.JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
		builder.add("key", index.ToString());
		builder.add("sender", index);
		builder.add("message", "Message" + index);
		builder.add("title", "Subject: " + index);
		builder.add("auto_collect", false);
		builder.add("collected", false);
		builder.add("start_time", 0);
		builder.add("end_time", 0);
		
		Mail item = new Mail(1, builder.build());
	
		return item;
	}

	/// <summary>
	/// Handles a single mailbox refresh: it hides the spinner, unsubscribes itself, then fills the
	/// list from args.mailbox and passes deepLinkedMail along.
	/// </summary>
	private void GameServerState_MailUpdated(object sender, GameServerState.MailboxEventArgs args)
	{
		mailList.loadingSpinner.SetActive(false);
        GameServerState.Instance.mailboxUpdated -= GameServerState_MailUpdated;
		
		StartCoroutine(mailList.DisplayMailList(deepLinkedMail, args.mailbox));
	}

    public override void Init()
	{
        ScaleToScreen();
        UIManager.Instance.hud.contextbar_.Disable();

        // With the server disabled no refresh can run, so the menu pops at once.
        if (GameServerState.disableServer)
        {
            Pop();
            return;
        }

        ServerCommand command = GameServerState.Instance.refreshMailbox();
        Game.Shared.Offer offer = GameServerState.Instance.findBestOffer(command, false);
        GameServerState.Instance.applyOffer(command, offer);
        if (GameServerState.Instance.isValidCommand(command, false))
        {
            GameServerState.Instance.commandExecute(command);
            // Subscribes only after a valid execute; GameServerState_MailUpdated removes this
            // subscription on the first update.
            GameServerState.Instance.mailboxUpdated += GameServerState_MailUpdated;
            mailList.loadingSpinner.SetActive(true);
        }
        else
        {
            Pop();
        }
    }
	
	public override void Pop()
	{
		base.Pop();

        UIManager.Instance.hud.contextbar_.Enable();
        mailList.MessageSelected -= MailListScript_MessageSelected;
		mailContents.BackButtonPressed -= MailContentsScript_BackButtonPressed;
		mailContents.DestroyMail -= MailContentsScript_DestroyMail;
        mailContents.UpdateEntry -= MailContentsScript_UpdateEntry;
		// Removing mailboxUpdated here also covers a menu that is popped before the refresh has
		// answered.
		GameServerState.Instance.mailboxUpdated -= GameServerState_MailUpdated;

        if (updateMailViewed)
		{
            GameMailView command = GameServerState.Instance.updateMail();
            Game.Shared.Offer offer = GameServerState.Instance.findBestOffer(command, false);
            GameServerState.Instance.applyOffer(command, offer);
            if (GameServerState.Instance.isValidCommand(command, false))
            {
                GameServerState.Instance.commandExecute(command);
            }
        }
		TransitionComplete();
	}
	
	public override void Hide()
	{
		if(gameObject != null)
			gameObject.SetActive(false);
	}
	
	public override void Show()
	{
		if(gameObject != null)
			gameObject.SetActive(true);
	}

	/// <summary>
	/// Only subscribes to mailboxUpdated; it sends no refresh command itself.
	/// </summary>
	public void FetchMail()
	{
        GameServerState.Instance.mailboxUpdated += GameServerState_MailUpdated;
    }

    private void MailContentsScript_FaderClicked(object sender, EventArgs args)
	{
		CloseMenu();
	}
	
	public override void CloseMenu()
	{
		// Both branches pop the menu; when target is the grid's selected entity, it is also
		// deselected.
		if (target != null && target.Grid.SelectedEntity == target) {
			UIManager.Instance.PopSpecificMenu(this.gameObject);
			target.Grid.DeselectEntity();
		} else {
			UIManager.Instance.PopSpecificMenu(this.gameObject);
		}
	}

	public override void AndroidBackPressed()
	{
		UIManager.Instance.PopSpecificMenu(this.gameObject);

		if (target.Grid.SelectedEntity != null && target.Grid.SelectedEntity == target)
		{
			target.Grid.DeselectEntity();
		}
	}

}
