/*
 * Pops the assigned menu when this collider is clicked, and does nothing if none is set.
 */
using UnityEngine;

public class MenuColliderPopper : MonoBehaviour
{
	public MenuScript pop;

	void OnClick() {
		if (pop != null) {
			UIManager.Instance.PopSpecificMenu (pop.gameObject);
		}
	}
}
