/*
 * Drives one order tile in the airship menu: it shows its quest's BOAT_FEED item and required
 * count, switches to a completed look, and tints its sprites on press and selection. Clicks go out
 * through OrderClicked. SetSelected applies the selected or normal look and raises
 * SelectionChanged only on a real change. It also disables the collider while the tile is selected
 * or its quest is done. HandleOrderCompleted matches the detail panel's OrderCompleted event.
 */
using System;
using UnityEngine;
using Game;
using Game.Shared;

public class AirshipOrderScript : MonoBehaviour
{
	public UI2DSprite itemSprite;
	public UILabel itemCountLabel;
	
	public UI2DSprite frameSprite;
	public UI2DSprite backingSprite;
	public UI2DSprite countFrame;
	public UI2DSprite countBacking;
	public GameObject completionCheck;
	
	private Color incompleteColour;
	private Color completeColour;
	private bool complete;
	
	private Game.Quest storedQuest;
	public Game.Quest StoredQuest
	{
		get { return storedQuest; }
	}
	
	private bool selected;
	
	public class SelectedArgs : EventArgs {
		public bool Selected { get; set; }
	}
	public delegate void SelectionChangedDelegate(AirshipOrderScript order, SelectedArgs args);
	public event SelectionChangedDelegate SelectionChanged;

	public delegate void OrderClickedDelegate(AirshipOrderScript order);
	public event OrderClickedDelegate OrderClicked;
	
	/// <summary>
	/// Base backing colors for incomplete and complete orders; SetComplete and deselection restore
	/// them.
	/// </summary>
	void Awake() {
		this.incompleteColour = new Color(0.82f, 0.79f, 0.69f);
		this.completeColour = new Color(0.76f, 1.0f, 0.58f);
	}
	
	public void Init(AirshipMenuScript parent, Quest quest) {
		this.storedQuest = quest;
		
		for (int i = 0; i < quest.data.goals.Count; i += 1) {
			QuestGoalBase goal = quest.data.goals[i];
			
			if (goal.eventName.Equals(QuestEventName.BOAT_FEED)) {
				itemSprite.sprite2D = GameServerState.Instance.getStaticData().getItemByID((int)goal.value).Icon;
				itemCountLabel.text = goal.count.count.ToString();
			}
		}
		
		// A completed quest starts with the check shown and the collider disabled, so the tile
		// takes no presses or clicks.
		SetComplete(quest.IsDone);
	}
	
	public void SetComplete(bool complete) {
		itemCountLabel.enabled = !complete;
		
		completionCheck.SetActive(complete);
		backingSprite.color = complete ? completeColour : incompleteColour;
		GetComponent<BoxCollider>().enabled = !complete;
		this.complete = complete;
	}
	
	/// <summary>
	/// Pressing subtracts 0.5 from each RGB channel and releasing adds it back, so a full press
	/// restores the RGB values. The label and check sprites are tinted only while they are shown.
	/// </summary>
	void OnPress (bool isDown)
    {
        Color color = new Color ();
        if (isDown) {
			color = new Color(-0.5f, -0.5f, -0.5f);
		} else {
			color = new Color(0.5f, 0.5f, 0.5f);
		}
		backingSprite.color += color;
		frameSprite.color += color;
		itemSprite.color += color;
		countFrame.color += color;
		countBacking.color += color;
		
		if (itemCountLabel.enabled) {
			itemCountLabel.color += color;
		}
		
		if (completionCheck.activeSelf) {
			UISprite[] completeSprites = completionCheck.GetComponentsInChildren<UISprite>();
			foreach (UISprite s in completeSprites) {
				s.color += color;	
			}
		}
	}
	
	void OnClick() {
		if (OrderClicked != null) {
			OrderClicked(this);
		}
	}
	
	/// <summary>
	/// Raises OrderClicked as if the tile had been clicked.
	/// </summary>
	public void Select() {
		OnClick();
	}
	
	/// <summary>
	/// The event fires only when the value changes, but the colors below are applied on every call.
	/// </summary>
	public void SetSelected(bool selected) {
		if (this.selected != selected) {
			this.selected = selected;
			if (SelectionChanged != null) {
				SelectedArgs args = new SelectedArgs();
				args.Selected = selected;
				SelectionChanged(this, args);
			}
		}
		
		BoxCollider col = GetComponent<BoxCollider>();
		if (col) {
			col.enabled = storedQuest.IsDone ? false : !selected;
		}
		
		// Despite its name this darkens by 0.2 per channel and leaves alpha alone; the count frame
		// and backing are then overwritten with a fixed color.
		Color brighten = new Color(-0.2f, -0.2f, -0.2f, 0.0f);
		
		if (selected) {
			backingSprite.color += brighten;
			frameSprite.color += brighten;
			itemSprite.color += brighten;
			countFrame.color += brighten;
			countBacking.color += brighten;
			
			countFrame.color = countBacking.color = new Color(0.658f, 0.583f, 0.224f);
			if (itemCountLabel.enabled) {
				itemCountLabel.color += brighten;
			}
			
			if (completionCheck.activeSelf) {
				UISprite[] completeSprites = completionCheck.GetComponentsInChildren<UISprite>();
				foreach (UISprite s in completeSprites) {
					s.color += brighten;	
				}
			}
		} else {
			// Deselecting resets each sprite to its base color rather than undoing the darkening.
			backingSprite.color = this.complete ? completeColour : incompleteColour;
			itemSprite.color = frameSprite.color = itemCountLabel.color = Color.white;
			countFrame.color = countBacking.color = new Color(0.823f, 0.729f, 0.305f);
			if (completionCheck.activeSelf) {
				UISprite[] completeSprites = completionCheck.GetComponentsInChildren<UISprite>();
				foreach (UISprite s in completeSprites) {
					s.color = Color.white;	
				}
			}
		}
	}
	
	/// <summary>
	/// Selects this tile when it is the clicked order and deselects it otherwise.
	/// </summary>
	private void AirshipOrderScript_OrderSelected(AirshipOrderScript order)
	{
		SetSelected(order == this);
	}
	
	/// <summary>
	/// Marks the tile complete whichever quest the arguments carry.
	/// </summary>
	public void HandleOrderCompleted(AirshipOrderDetails.OrderDetailArgs args) {
		SetComplete(true);
	}
}
