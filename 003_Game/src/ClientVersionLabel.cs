using UnityEngine;

using UnityCommon;

/// <summary>
/// Quick and dirty script to populate a label with the client version of the currently running app.
/// </summary>
public class ClientVersionLabel : MonoBehaviour
{
	public UILabel versionLabel;

	public UILabel buildLabel;

	private void Start()
	{
		// Each label is optional. When its version or build string is empty it is disabled, so no
		// bare caption is shown.
		if (versionLabel != null)
		{
			string versionString = ClientVersion.GetClientVersionString();
			if (!string.IsNullOrEmpty(versionString))
			{
				// Formats as the localized caption followed by the version, e.g. "<caption>
				// 1.2.3".
				versionLabel.text = string.Format("{0} {1}", SOLVEDEXLocalization.Instance.getString("LABEL_CLIENT_VERSION"), versionString);
			}
			else
			{
				versionLabel.enabled = false;
			}
		}

		if (buildLabel != null)
		{
			string buildString = ClientVersion.GetClientBuild();
			if (!string.IsNullOrEmpty(buildString))
			{
				buildLabel.text = string.Format("{0} {1}", SOLVEDEXLocalization.Instance.getString("LABEL_CLIENT_BUILD"), buildString);
			}
			else
			{
				buildLabel.enabled = false;
			}
		}
	}
}
