/*
 * Sets a category heading and re-anchors the two divider widgets so they fit the new label text.
 */
using UnityEngine;

public class VaultDivider : MonoBehaviour
{
	public UILabel categoryLabel;

	public UIWidget leftDiv;

	public UIWidget rightDiv;

	public void SetLabel(string label)
	{
		this.categoryLabel.text = label.ToString();
		this.leftDiv.ResetAndUpdateAnchors();
		this.rightDiv.ResetAndUpdateAnchors();
	}
}
