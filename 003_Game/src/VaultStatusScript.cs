/*
 * Vault capacity indicator shown while collected items fly into the vault. OnTweenStarted adds an
 * item to the in-flight list and plays the Entering animation. OnTweenCompleted removes the item,
 * stamps the collection time, bounces the vault icon and plays a sound. Update plays Exiting once
 * nothing is in flight and 1000 server-time units have passed since the last arrival.
 */
using Game;
using Game.Shared;
using System;
using System.Collections.Generic;
using UnityEngine;

public class VaultStatusScript : MonoBehaviour
{
	private const long TIME_TO_EXIT = 1000L;

	public UILabel capacityLabel;

	public UIProgressBar capacityBar;

	public TweenScale vaultScaleTween;

	public Sprite defaultGradient;

	public Sprite overflowGradient;

	private Animator animator;

	private List<CollectedItem> inFlight;

	private ServerTime lastCollection;

	private void Awake()
	{
		this.animator = base.GetComponent<Animator>();
		this.inFlight = new List<CollectedItem>();
	}

	private void Update()
	{
		if (this.inFlight.Count == 0 && this.lastCollection.isValid() && GameServerState.Instance.getTime().getLong() - this.lastCollection.getLong() >= 1000L)
		{
			// Clearing the stamp makes Exiting fire only once per idle period.
			this.lastCollection = ServerTime.InvalidTime();
			this.animator.ResetTrigger("Entering");
			this.animator.SetTrigger("Exiting");
		}
	}

	public void OnTweenStarted(CollectedItem item)
	{
		this.inFlight.Add(item);
		this.UpdateCapacity();
		// Resetting the opposite trigger keeps an already queued Exiting from playing after
		// Entering.
		this.animator.ResetTrigger("Exiting");
		this.animator.SetTrigger("Entering");
	}

	public void OnTweenCompleted(CollectedItem item)
	{
		if (this.inFlight.Contains(item))
		{
			this.inFlight.Remove(item);
		}
		this.lastCollection = GameServerState.Instance.getTime();
		this.TriggerVaultScaleTween();
		this.UpdateCapacity();
		AudioManager.PlaySound(SingletonScriptableObjectWithPath<AllData>.Instance.MenuData.SoundItemEntersVault, AudioManager.SoundContext.ANY);
	}

	private void UpdateCapacity()
	{
		int playerInventoryLimit = GameServerState.Instance.getPlayerInventoryLimit();
		int num = GameServerState.Instance.getPlayerInventory().getRequiredSpaces();
		// Items still in flight count as already stored. Example: 40 used, 5 in flight and a limit
		// of 50 give a bar of 0.9 and "45 / 50"; above the limit the overflow gradient is shown.
		num += GameServerState.Instance.getPlayerInventory().calculateSpaceRequired(this.inFlight, -1);
		this.capacityBar.value = (float)num / (float)playerInventoryLimit;
		this.capacityLabel.text = num.ToString() + " / " + playerInventoryLimit.ToString();
		if (num > playerInventoryLimit)
		{
			this.capacityBar.foregroundWidget.GetComponent<UI2DSprite>().sprite2D = (AlphaSprite)this.overflowGradient;
		}
		else
		{
			this.capacityBar.foregroundWidget.GetComponent<UI2DSprite>().sprite2D = (AlphaSprite)this.defaultGradient;
		}
	}

	private void TriggerVaultScaleTween()
	{
		this.vaultScaleTween.ResetToBeginning();
		this.vaultScaleTween.PlayForward();
	}
}
