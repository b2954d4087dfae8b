/*
 * Shows one upgrade requirement as an icon and an "owned / required" count, green when met and red
 * otherwise. Init draws the current state. Refresh starts a count-up from the shown value to the
 * new inventory count, which Update animates until the requirement is met and the checkmark scales
 * in.
 */
using Game;
using Game.Shared;
using UnityEngine;

public class UpgradeRequirementEntry : MonoBehaviour
{
	private const long TWEEN_TIME = 1000L;

	public UI2DSprite itemSprite;

	public UI2DSprite checkmark;

	public UILabel countLabel;

	private InventoryEntity requirement;

	private long owned;

	private long required;

	private long tweenFrom;

	private long tweenTo;

	private ServerTime tweenStartTime;

	public void Init(InventoryEntity requirement)
	{
		this.requirement = requirement;
		this.itemSprite.load(requirement.getStaticData().IconRef);
		this.itemSprite.GetComponent<EntityStaticRepresentation>().EntityStatic = requirement.getStaticData();
		this.required = requirement.getCount();
		// Owned is capped at required, so a surplus still reads, for example, 5 / 5.
		this.owned = (long)Mathf.Clamp((float)GameServerState.Instance.getPlayerInventory().count(requirement.getDatabaseID()), 0f, (float)this.required);
		string str = (this.owned >= this.required) ? "[00FF00]" : "[FF0000]";
		this.countLabel.text = string.Format("{0}{1:n0} [-]/ {2:n0}", str, this.owned, this.required);
		if (this.owned < this.required)
		{
			this.checkmark.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (this.tweenStartTime.isValid())
		{
			// Mathf.Lerp clamps its fraction, so after 1000 server-time units the value stays at
			// tweenTo. Example: counting from 3 to 5, the halfway point gives 4.
			long num = (long)Mathf.Lerp((float)this.tweenFrom, (float)this.tweenTo, (float)(GameServerState.Instance.getTime().getLong() - this.tweenStartTime.getLong()) / 1000f);
			string str = (num >= this.required) ? "[00FF00]" : "[FF0000]";
			this.countLabel.text = string.Format("{0}{1:n0} [-]/ {2:n0}", str, num, this.required);
			// Reaching the requirement stops the tween and shows the checkmark once.
			if (num >= this.required)
			{
				this.tweenStartTime = ServerTime.InvalidTime();
				this.checkmark.gameObject.SetActive(true);
				this.checkmark.GetComponent<TweenScale>().PlayForward();
			}
		}
	}

	public void Refresh()
	{
		this.tweenFrom = this.owned;
		this.tweenTo = GameServerState.Instance.getPlayerInventory().count(this.requirement.getDatabaseID());
		this.tweenStartTime = GameServerState.Instance.getTime();
	}
}
