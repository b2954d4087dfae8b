/*
 * Shows owned and required counts on two labels and colors the owned count red while it is below
 * the requirement.
 */
using UnityEngine;

public class RecipeRequirementLabelScript : MonoBehaviour
{
	private int numOwned_;

	private int numRequired_;

	public UILabel ownedLabel_;

	public UILabel requiredLabel_;

	public void Init(int numOwned, int numRequired)
	{
		numOwned_ = numOwned;
		numRequired_ = numRequired;

		ownedLabel_.text = numOwned.ToString();
		requiredLabel_.text = '/' + numRequired.ToString();

		// Offset attached to requiredLabel_
		requiredLabel_.GetComponent<UIAnchor>().pixelOffset.x = (requiredLabel_.width - ownedLabel_.width) / 2f;

		if (numOwned < numRequired)
		{
			ownedLabel_.color = Color.red;
		}
		else
		{
			ownedLabel_.color = Color.green;
		}
	}
}
