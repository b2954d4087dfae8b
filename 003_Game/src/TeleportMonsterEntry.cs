/*
 * Displays one draggable monster row for a chosen island. Init captures the widgets' original
 * colors once and fills in the icon, species, level and name. It prepares a teleport command,
 * applies the best offer and validates it, then shows travel time, the first cost entity and the
 * first reward. The row is dimmed and its sprite collider turned off when the monster has an
 * active placeholder or the validation code is not accepted. Grab and drop events from the
 * DraggableUIElement are passed on as EntryGrabbed and EntryDropped, carrying the row itself.
 */
using System;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;

public class TeleportMonsterEntry : MonoBehaviour
{
	public UI2DSprite monsterSprite;
	public UI2DSprite currencySprite;
	public UI2DSprite backing;
	public UI2DSprite frame;
	public UI2DSprite levelBacking;
	public UI2DSprite levelFrame;
	public UI2DSprite leaf;
	public UI2DSprite timeSprite;
	public UI2DSprite rewardSprite;

	public UILabel monsterName;
	public UILabel monsterSpecies;
	public UILabel monsterLevel;
	public UILabel teleportTime;
	public UILabel teleportCost;
	public UILabel levelLabel;
	public UILabel busyLabel;
	public UILabel rewardLabel;

	private Monster monster;
	
	public delegate void EntryGrabbedDelegate(TeleportMonsterEntry entry);
	public delegate void EntryDroppedDelegate(TeleportMonsterEntry entry);
	
	public event EntryGrabbedDelegate EntryGrabbed;
	public event EntryDroppedDelegate EntryDropped;

	/// <summary>
	/// Parallel to widgetColors: widgetColors[i] holds the starting color of widgets[i], so
	/// SetActive can always dim from or restore to that base.
	/// </summary>
	private UIWidget[] widgets;
	private Color[] widgetColors;
	public DraggableUIElement draggable;

	private GameTeleportPrep2 teleportPrepCommand;

	/// <summary>
	/// Written only through SetActive or the Active setter, and read by the list's sort to put
	/// active rows first.
	/// </summary>
	private bool active_;

	public Monster Monster
	{
		get
		{
			return monster;
		}
	}

	public GameTeleportPrep2 TeleportPrepCommand
	{
		get
		{
			return teleportPrepCommand;
		}
	}

	public DraggableUIElement DraggableUIElement
	{
		get
		{
			return draggable;
		}
	}

	public bool Active
	{
		get
		{
			return active_;
		}
		set
		{
			active_ = value;
		}
	}

	public void Init(TeleporterMenuScript menuScript, Monster monster, IslandStatic island)
	{
		// Colors are captured only on the first Init, so a pooled row that was dimmed earlier is
		// restored to its true original colors rather than to dimmed ones.
		if(widgets == null)
		{
            widgets = new UIWidget[]
                      {
                          monsterSprite,
                          currencySprite,
                          backing,
                          frame,
                          levelBacking,
                          levelFrame,
                          leaf,
                          timeSprite,
                          monsterName,
                          monsterSpecies,
                          monsterLevel,
                          teleportCost,
                          teleportTime,
                          levelLabel,
                          rewardSprite,
                          rewardLabel
                      };

			widgetColors = new Color[widgets.Length];
			for(int i = 0; i < widgets.Length; i++)
			{
				widgetColors[i] = widgets[i].color;
			}
		}

		this.monster = monster;
		// For example a species named "Dragon" and a monster named "Rex" give the object name
		// "Dragon-Rex".
		name = string.Format("{0}-{1}", monster.getStaticData().name, monster.getName());
		
		monsterSprite.load(monster.getStaticData().IconRef);

		monsterSpecies.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(monster.getStaticData().getName());
		monsterLevel.text = monster.getLevel().ToString();
		monsterName.text = monster.getName();
		
		// The menu target's instance item is passed as the teleporter.
		teleportPrepCommand = GameServerState.Instance.teleportPrep(menuScript.target.InstanceItem, monster, island.getDatabaseID());
		Offer offer = GameServerState.Instance.findBestOffer(teleportPrepCommand, false);
		GameServerState.Instance.applyOffer(teleportPrepCommand, offer);
		ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(teleportPrepCommand);

        // Days are folded into hours and every field is zero-padded below 10. So 90061 seconds (1
        // day, 1 h, 1 min, 1 s) shows as "25:01:01", and 100 hours shows as "100:00:00".
        TimeSpan ts = TimeSpan.FromSeconds(GameTeleportPrep2.teleportTime(monster, island.getDatabaseID(), teleportPrepCommand));
        int hours = ts.Days * 24 + ts.Hours;
        int minutes = ts.Minutes;
        int seconds = ts.Seconds;
        string hoursString = (hours < 10 ? "0" : string.Empty) + hours.ToString();
        string minutesString = (minutes < 10 ? "0" : string.Empty) + minutes.ToString();
        string secondsString = (seconds < 10 ? "0" : string.Empty) + seconds.ToString();
        teleportTime.text = string.Format("{0}:{1}:{2}", hoursString, minutesString, secondsString);

		
		// Only the first cost entity is displayed. When the list is null or empty, the currency
		// sprite and cost label are left as they are.
		var entities = GameTeleportPrep2.costTeleportPrep(monster, island.getDatabaseID(), teleportPrepCommand);
		if(entities != null && entities.Count > 0)
		{
			var curr = entities[0];
			currencySprite.load(curr.getStaticData().IconRef);
			teleportCost.text = curr.getCount().ToString();
			FontProperties.ApplyProperties(curr.getStaticData().fontProperties, teleportCost);
		}

		// The reward sprite and label are shown only when there is at least one reward, and only
		// the first is displayed, e.g. a count of 50 shows as "+50".
		var rewards = GameServerState.Instance.commandReward(teleportPrepCommand);
		rewardSprite.gameObject.SetActive(rewards.Count > 0);
		rewardLabel.gameObject.SetActive(rewards.Count > 0);
		if(rewards.Count > 0)
		{
			var reward = rewards[0];
			rewardSprite.load(reward.getStaticData().IconRef);
			rewardLabel.text = "+" + reward.getCount();
			FontProperties.ApplyProperties(reward.getStaticData().fontProperties, rewardLabel);
		}
		
		// The list goes back through ReturnInventoryEntityList only after the first reward's
		// fields are read, and nothing here keeps a reference to it.
		GameServerState.ReturnInventoryEntityList(rewards, true);

        UIGameEntity monsterActive = null;
        // The monster's placed entity is looked up by instance id on the target's grid, and an
        // entity with an active placeholder marks the monster as busy.
        if (menuScript.target.Grid.IslandEntityMap.ContainsKey(monster.getInstanceId()))
        {
            monsterActive = menuScript.target.Grid.IslandEntityMap[monster.getInstanceId()];
        }

        if (monsterActive != null && monsterActive.ActivePlaceholder != null)
        {
            SetActive(false);
            currencySprite.gameObject.SetActive(false);
            teleportCost.gameObject.SetActive(false);
            busyLabel.gameObject.SetActive(true);
        }
		else
        {
            // This accepted set differs from the island list's: LAST_ENTITY_OF_TYPE enables the
            // row, while REQUIREMENTS_NOT_MET dims it even though the island list counts such
            // monsters.
            SetActive(code == ServerCommand.ValidationCode.OK ||
                      code == ServerCommand.ValidationCode.INSUFFICIENT_CURRENCY ||
                      code == ServerCommand.ValidationCode.LAST_ENTITY_OF_TYPE);
            currencySprite.gameObject.SetActive(true);
            teleportCost.gameObject.SetActive(true);
            busyLabel.gameObject.SetActive(false);
        }

		// Handlers are removed before being added, so a pooled entry that is initialised twice
		// raises its events only once.
		draggable.ElementGrabbed -= draggable_ElementGrabbed;
		draggable.ElementDropped -= draggable_ElementDropped;
		draggable.ElementGrabbed += draggable_ElementGrabbed;
		draggable.ElementDropped += draggable_ElementDropped;
	}

	private void draggable_ElementGrabbed(object sender, System.EventArgs args)
	{
		if(EntryGrabbed != null)
		{
			EntryGrabbed.Invoke(this);
		}
	}

	private void draggable_ElementDropped(object sender, System.EventArgs args)
	{
		if(EntryDropped != null)
		{
			EntryDropped.Invoke(this);
		}
	}

	private void SetActive(bool active)
	{
		// Adding this lowers each RGB channel by 0.5 and leaves alpha alone, so white (1, 1, 1, 1)
		// becomes (0.5, 0.5, 0.5, 1).
		Color discount = new Color(-.5f,-.5f,-.5f, 0);
		for(int i = 0; i < widgets.Length; i++)
		{
			Color currColor = widgetColors[i];
			
			if(!active)
			{
				currColor += discount;
			}
			
			widgets[i].color = currColor;
		}
		// An inactive row's monster sprite loses its collider, so it no longer takes
		// collider-based input.
		monsterSprite.GetComponent<BoxCollider>().enabled = active;
		active_ = active;
	}

	private void OnDestroy()
	{
		// A sprite that is still a child of this row is destroyed along with it. Only a sprite
		// that has been reparented elsewhere needs its own Destroy call.
		if(monsterSprite != null && monsterSprite.transform.parent != transform)
		{
			NGUITools.Destroy(monsterSprite.gameObject);
		}
		UnityCommon.Singleton.SingletonBehaviour<ResourceCleanup>.Instance.cleanup();
	}
}
