/*
 * A single row in the mail list. It shows the sender, localized subject and sent time, an unread
 * icon while the mail is unviewed, and an attachment button while attachments remain uncollected.
 * Clicks are forwarded through MessageSelected with the viewAttachment flag.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using MailSystem;

public class MailEntryScript : MonoBehaviour {

	public delegate void MessageSelectedDelegate (Mail message, bool openAttachments);

	/// <summary>
	/// This is a plain delegate field rather than an event, so owners combine handlers with += and
	/// -= directly.
	/// </summary>
	public MessageSelectedDelegate MessageSelected;

	public UILabel senderLabel;

	public UILabel subjectLabel;

	public UILabel sentLabel;

	public UI2DSprite notificationIcon;

	public GameObject attachmentButton;

	public PlayerPortrait playerPortrait;

	public Game.PortraitStatic adminPortrait;

	public bool noToAttachments = false;

	public bool yesToAttachments = true;

	public Mail mailData { get; private set; }

	private bool started = false;

	public void OnButtonClick(bool viewAttachment) {
		if (MessageSelected != null) {
			MessageSelected(mailData, viewAttachment);
		}
	}

	public void Init (Mail mailData) {
		this.mailData = mailData;
		senderLabel.text = mailData.senderName + "";
		subjectLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(mailData.subject);
		// startTime is milliseconds since the Unix epoch in UTC. For example, 0 gives 01/01/1970
		// 12:00 AM before conversion to local time; the result is substituted for {DATE}.
		System.DateTime sDate = new System.DateTime(1970,1,1, 0,0,0, System.DateTimeKind.Utc).AddMilliseconds(mailData.startTime);
		System.DateTime localSDate = sDate.ToLocalTime();
        string options = "dd/MM/yyyy h:mm tt";
		string localSDateString = localSDate.ToString(options);
		Regex localSDateRegex = new Regex("{DATE}");
        sentLabel.text = localSDateRegex.Replace(UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_MAIL_SENT_DATE"), localSDateString);

		UpdateEntry();

		if (started) {
			playerPortrait.SetImage(mailData.senderImage);
		}
	}

	void Start () {
		started = true;
		if (mailData != null)
		{
			// The portrait is set here when Init happened before the object's first frame; once
			// Start has run, Init sets it instead.
			playerPortrait.SetImage(mailData.senderImage);
		}
	}

	/// <summary>
	/// Safe to call again after the mail changes; both indicators are recomputed from mailData.
	/// </summary>
	public void UpdateEntry () {
		notificationIcon.gameObject.SetActive(!mailData.viewed);
		
		attachmentButton.SetActive(mailData.hasAttachment() && !mailData.allAttachmentsCollected());
	}
}
