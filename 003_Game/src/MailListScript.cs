/*
 * Builds the scrollable mailbox list from a Mailbox, reusing rows from a pool, and maps each mail
 * id to its row in mailLookup. Row clicks are forwarded through MessageSelected, and the row is
 * refreshed afterwards. DeleteMessage and UpdateMessage find rows by id. The empty label tracks
 * whether the grid has any rows.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using MailSystem;

public class MailListScript : MonoBehaviour {

	public delegate void MessageSelectedDelegate (Mail message, bool viewAttachment);

	public event MessageSelectedDelegate MessageSelected;

	public GameObject mailEntryPrefab;

	public UIGrid grid;

	public GameObject entityPool;

	public GameObject loadingSpinner;

	public UILabel mailboxEmpty;

	public bool IsLoading { get; set; }
	
	private Dictionary<string, MailEntryScript> mailLookup;

	private void Awake () {
		mailLookup = new Dictionary<string, MailEntryScript>();
	}
	
	private GameObject RetrieveMailEntry () {
		GameObject mailEntry = null;
		
		if (entityPool.transform.childCount > 0) {
			mailEntry = entityPool.transform.GetChild(0).gameObject;
		}
		else {
			mailEntry = NGUITools.AddChild(entityPool, mailEntryPrefab);
		}
		
		return mailEntry;
	}
	
	/// <summary>
	/// The empty label is updated after each dismissal, so it appears once the last row leaves the
	/// grid.
	/// </summary>
	private void DismissMailEntry (GameObject mailEntry) {
		mailEntry.transform.parent = entityPool.transform;
		mailboxEmpty.gameObject.SetActive(grid.transform.childCount == 0);
	}
	
	/// <summary>
	/// Unhooks, unmaps and pools every row, so the lookup is empty before a rebuild.
	/// </summary>
	private void DismissAllMailEntries () {
		while (grid.transform.childCount > 0) {
			GameObject mailContents = grid.transform.GetChild(0).gameObject;
			MailEntryScript mailEntryScript = mailContents.GetComponent<MailEntryScript>();
			mailEntryScript.MessageSelected -= MailEntryScript_MessageSelected;
			if (mailLookup.ContainsKey(mailEntryScript.mailData.id)) {
				mailLookup.Remove(mailEntryScript.mailData.id);	
			}
			DismissMailEntry(grid.transform.GetChild(0).gameObject);
		}
	}
	
	/// <summary>
	/// Listeners run first; the row is then refreshed so its unread and attachment indicators
	/// reflect any changes they made.
	/// </summary>
	private void MailEntryScript_MessageSelected (Mail mailData, bool viewAttachment) {
		if (MessageSelected != null) {
			MessageSelected(mailData, viewAttachment);
		}
		
		MailEntryScript mailEntryScript;
		if (mailLookup.TryGetValue(mailData.id, out mailEntryScript)) {
			mailEntryScript.UpdateEntry();
		}
	}
	
	/// <summary>
	/// Rebuilds the list, yielding after 16 ms of work per frame. The mail is walked from last to
	/// first; ids already in the lookup are skipped, so duplicate ids give one row. A null
	/// deepLinkedMail never matches, since CompareTo with null returns nonzero.
	/// </summary>
	public IEnumerator DisplayMailList (string deepLinkedMail, Mailbox inbox) {
		GetComponent<UIScrollView>().ResetPosition();
		loadingSpinner.SetActive(true);
		DismissAllMailEntries();
		
		var startTime = System.DateTime.Now;
		List<Mail> mailList = new List<Mail>(inbox.mail);
		MailSystem.Mail deepLink = null;
		for (int i = (mailList.Count - 1); i >= 0; i--) { 
			if (!mailLookup.ContainsKey(mailList[i].id)) {
				MailEntryScript script = RetrieveMailEntry().GetComponent<MailEntryScript>();
				script.Init(mailList[i]);
				script.MessageSelected += MailEntryScript_MessageSelected;
				script.GetComponent<UIDragScrollView>().scrollView = GetComponent<UIScrollView>();
				script.transform.parent = grid.transform;
				// Rows stay inactive until every row exists; they are then activated together
				// after the grid is repositioned.
				script.gameObject.SetActive(false);
				mailLookup.Add(mailList[i].id, script);

				if (mailList[i].id.CompareTo(deepLinkedMail) == 0) {
					deepLink = mailList[i];
				}
			}
			if ((System.DateTime.Now - startTime).TotalMilliseconds >= 16f) {
				yield return null;
				startTime = System.DateTime.Now;
			}
		}
		
		grid.Reposition();
		loadingSpinner.SetActive(false);
		mailboxEmpty.gameObject.SetActive(grid.transform.childCount == 0);
		for (int i = 0; i < grid.transform.childCount; i ++) {
			grid.transform.GetChild(i).gameObject.SetActive(true);
		}
		GetComponent<UIScrollView>().ResetPosition();

		if (deepLink != null) {
			// The deep-linked mail is opened with viewAttachment set to true.
			MailEntryScript_MessageSelected(deepLink, true);
		}

		yield return null;
	}
	
	public void DeleteMessage (Mail mailData) {
		MailEntryScript mailEntryScript;
		if (mailLookup.TryGetValue(mailData.id, out mailEntryScript)) {
			// The lookup entry and the row's handler are released, so the pooled row can be
			// reused for another mail.
			mailEntryScript.MessageSelected -= MailEntryScript_MessageSelected;
			mailLookup.Remove(mailData.id);
			DismissMailEntry(mailEntryScript.gameObject);
			grid.Reposition();
		}
	}
	
	public void UpdateMessage (Mail mailData) {
		MailEntryScript mailEntryScript;
		if (mailLookup.TryGetValue(mailData.id, out mailEntryScript)) {
			mailEntryScript.UpdateEntry();
		}
	}
}
