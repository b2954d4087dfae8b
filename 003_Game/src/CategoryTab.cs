/*
 * Runs one category tab of an NGUI tab strip. The UIToggle on the same object calls ValueChanged,
 * which raises CategorySelected with the tab's entity type and tints the backing, and OnPress
 * darkens an unselected tab while it is held. Init must run before ValueChanged, SetEnabled or
 * OnPress, because it caches the toggle and the tint colours. A badge counts new entities of this
 * tab's type and is refreshed on Init, on SetEnabled and on every NewEntitesChanged from the
 * player options.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;
using Game.Shared;
using Options;
using Sirenix.OdinInspector;

public class CategoryTab : MonoBehaviour
{
	public delegate void CategorySelectedDelegate(EntityType entityType);
	public event CategorySelectedDelegate CategorySelected;

	[ShowInInspector]
	public EntityType entityType;
	[ShowInInspector]
	public UI2DSprite frame;
	[ShowInInspector]
	public UI2DSprite backing;
	[ShowInInspector]
	public UI2DSprite icon;
	[ShowInInspector]
	public Shader standardShader;
	[ShowInInspector]
	public Shader disabledShader;
	[ShowInInspector]
	public GameObject newItemNotification;
	[ShowInInspector]
	public UILabel newItemLabel;

	private Color selectedColour;
	private Color deselectedColour;
	private Color pressedColour;
	private UIToggle toggleComponent;

	private bool tabEnabled = true;

	public UIToggle ToggleComponent { get { return toggleComponent; } }
	public bool IsEnabled { get { return tabEnabled; } }

	/// <summary>
	/// The toggle calls this on select and on deselect. Only a selection raises the event, but
	/// either one updates the tint.
	/// </summary>
	public void ValueChanged()
	{
		// the Enabled property shouldn't really work on NGUI, but it does...
		if (!this.enabled)
		{
			return;
		}

		if (toggleComponent.value && CategorySelected != null)
		{
			CategorySelected(entityType);
		}

		Tint(toggleComponent.value ? selectedColour : deselectedColour);
	}

	private void Tint(Color color)
	{
		backing.color = color;
	}

	void Awake()
	{
		// Paired with the unsubscribe in OnDestroy, so the options object keeps no handler for a
		// destroyed tab.
		GameServerState.Instance.getPlayerOptions().NewEntitesChanged += UpdateNewItemNotification;
	}

	void OnDestroy()
	{
		GameServerState.Instance.getPlayerOptions().NewEntitesChanged -= UpdateNewItemNotification;
	}

	public void Init()
	{
		toggleComponent = GetComponent<UIToggle>();

		deselectedColour = new Color(0.6f, 0.6f, 0.6f);
		selectedColour = Color.white;
		pressedColour = new Color(0.45f, 0.45f, 0.45f);

		UpdateNewItemNotification();
	}

	public void SetEnabled(bool enabled)
	{
		tabEnabled = enabled;
		// A disabled tab is grey and uses the disabled shader on all three sprites. Turning off
		// its collider and toggle also stops it from being clicked.
		Tint(enabled ? selectedColour : deselectedColour);

		if (enabled)
		{
			frame.shader = standardShader;
			backing.shader = standardShader;
			icon.shader = standardShader;
		}
		else
		{
			frame.shader = disabledShader;
			backing.shader = disabledShader;
			icon.shader = disabledShader;
		}

		GetComponent<BoxCollider>().enabled = enabled;
		toggleComponent.enabled = enabled;

		UpdateNewItemNotification();
	}

	public void SetTouchEnabled(bool enabled)
	{
		GetComponent<BoxCollider>().enabled = enabled;
	}

	private void UpdateNewItemNotification()
	{
		if (newItemNotification == null)
		{
			return;
		}

		if (tabEnabled)
		{
			List<EntityStatic> newEntities = GameServerState.Instance.getPlayerOptions().NewEntities;

			int count = 0;

			int islandId = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();

			for (int i = 0; i < newEntities.Count; i++)
			{
				if (newEntities[i].getType() == entityType)
				{
					// Monsters count only if they are valid for the current island. Other types
					// count on any island.
					if (entityType != EntityType.MONSTER || (newEntities[i] as MonsterStatic).isValidIsland(islandId))
					{
						count++;
					}
				}
			}

			if (count > 0 && tabEnabled)
			{
				newItemNotification.SetActive(true);
				newItemLabel.text = count.ToString();
			}
			else
			{
				newItemNotification.SetActive(false);
			}
		}
		else
		{
			if (newItemNotification.activeSelf)
			{
				newItemNotification.SetActive(false);
			}
		}
	}

	private void OnPress(bool isDown)
	{
		// A selected tab keeps its tint while pressed. Only an unselected one shows the pressed
		// colour, and it goes back to grey on release.
		if (!toggleComponent.value)
		{
			Tint(isDown ? pressedColour : deselectedColour);
		}
	}
}
