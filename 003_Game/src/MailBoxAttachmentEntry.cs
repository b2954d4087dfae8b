/*
 * Shows one mail attachment with its item icon, quantity and collected state. Init looks up the
 * item by attachment.dbId and calls Refresh, which chooses the quantity, the font style and the
 * greying. A click while the button is enabled raises AttachmentSelected and then re-applies the
 * collected state from the attachment, so a handler that collects the item changes the look at
 * once.
 */
using UnityEngine;
using Game;

public class MailBoxAttachmentEntry : MonoBehaviour
{
    public UI2DSprite itemSprite;
    public UILabel itemQuantity;
    public GameObject collectedObj;

    public delegate void AttachmentSelectedDelegate(MailBoxAttachmentEntry entry);
    public event AttachmentSelectedDelegate AttachmentSelected;

    private Game.EntityStatic entityStatic;
    private int quantity;
    private string attachmentID;
    private MailSystem.Attachment attachment;
    private UIButton buttonComponent;
    private FontProperties quantityFontProperties = new FontProperties();

    private void Awake()
    {
        buttonComponent = GetComponent<UIButton>(); // cache this

        // Snapshots the label's default font settings before any item-specific font overwrites
        // them. Refresh restores this snapshot for items without a custom font.
        FontProperties.CopyProperties(quantityFontProperties, itemQuantity);
    }

    private void OnClick()
    {
        if (AttachmentSelected != null && buttonComponent.enabled == true)
        {
            AttachmentSelected(this);

            SetAttachmentCollected(attachment.allCollected);
        }
    }

    private void SetAttachmentCollected(bool collected)
    {
        itemSprite.color = collected ? Color.gray : Color.white;
        itemQuantity.color = collected ? Color.gray : Color.white;
        collectedObj.SetActive(collected);
        // Once collected, the button stops accepting clicks.
        buttonComponent.isEnabled = !collected;
    }

    public string AttachmentID
    {
        get { return attachmentID; }
    }

    public MailSystem.Attachment Attachment
    {
        get { return attachment; }
    }

    public int Quantity
    {
        get { return quantity; }
    }

    public void Refresh()
    {
        // A fully collected attachment shows its total amount; otherwise the uncollected remainder
        // is shown.
        quantity = (attachment.allCollected ? attachment.amount : attachment.uncollected);

        // Quantities of 1 or less show nothing. 1500 shows as "x1,500", using the current
        // culture's group separator.
        itemQuantity.text = quantity > 1 ? ("x" + quantity.ToString("N0")) : string.Empty;

        if (entityStatic.fontProperties.useCustom)
        {
            FontProperties.ApplyProperties(entityStatic.fontProperties, itemQuantity);
        }
        else
        {
            FontProperties.ApplyProperties(quantityFontProperties, itemQuantity);
        }

        SetAttachmentCollected(attachment.allCollected);
    }

    public void Init(string attachmentID, MailSystem.Attachment attachment)
    {
        this.attachmentID = attachmentID;
        this.attachment = attachment;

        entityStatic = GameServerState.Instance.getStaticData().getItemByID(attachment.dbId);

        itemSprite.load(entityStatic.IconRef);

        Refresh();
    }
}
