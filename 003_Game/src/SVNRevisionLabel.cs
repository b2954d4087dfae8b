/*
 * Shows the revision from the global project settings on the label as "r" plus the value, or hides
 * the label when that setting is empty.
 */
using UnityEngine;

public class SVNRevisionLabel : MonoBehaviour
{
    public UILabel label;

	#region UNITY_FUNCTIONS
	private void Start()
	{
		if (label != null)
		{
			string _rev = ProjectSettings.GlobalSettings.getSetting("SVN_REVISION", string.Empty);
			
			if (!string.IsNullOrEmpty(_rev))
			{
				label.text = string.Format("SVN Revision: r{0}", _rev);
			}
			else
			{
				label.enabled = false;
			}
		}
	}
	#endregion
}
