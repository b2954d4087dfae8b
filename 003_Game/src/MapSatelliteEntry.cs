/*
 * Shows one island on the satellite map: its sprite, localized name, teleport level and an
 * owned/total monster count. With a null island it shows a coming-soon placeholder instead. Init
 * must run before the other members, because it fills toTint and IslandStatic, which SetEnabled,
 * OnPress and OnClick read. SetEnabled and OnPress brighten or darken the tinted widgets by
 * multiplying their colors, and the enabled flag gates presses and clicks. Clicking another island
 * adds it to the player if needed, closes the menu, clears crystals and loads the island behind a
 * screen transition.
 */
using System;
using UnityEngine;
using Game;
using Game.Shared;
using Game.Shared.Command;
using UnityCommon.Singleton;
using UnityCommon;
using Prime31.TransitionKit;
using Sirenix.OdinInspector;
using System.Collections.Generic;
public class MapSatelliteEntry : MonoBehaviour
{
    [ShowInInspector]
    [SerializeField]
    protected UI2DSprite islandSprite;

    [ShowInInspector]
    [SerializeField]
    protected UILabel islandNameLabel;

    [ShowInInspector]
    [SerializeField]
    protected UILabel monsterLevelLabel;

    [ShowInInspector]
    [SerializeField]
    protected UILabel monstersTeleportedLabel;

    [ShowInInspector]
    [SerializeField]
    protected UILabel unavailableLabel;

    [ShowInInspector]
    [SerializeField]
    protected AlphaSprite comingSoonSprite;

    [ShowInInspector]
    [SerializeField]
    protected UI2DSprite infoButton;

    /// <summary>
    /// Widgets whose colors get scaled on enable or press; assigned in Init, so the array is null
    /// before Init runs.
    /// </summary>
    protected UIWidget[] toTint;

    /// <summary>
    /// This field hides the inherited Behaviour.enabled, so it does not switch the component off;
    /// it only gates OnPress, OnClick and SetEnabled. Starting true makes a first SetEnabled(true)
    /// return without tinting.
    /// </summary>
    protected bool enabled = true;

    public IslandStatic IslandStatic { get; protected set; }

    public virtual void Init(IslandStatic islandStatic)
    {
        toTint = new UIWidget[] { islandSprite, monstersTeleportedLabel, infoButton };

        IslandStatic = islandStatic;

        // Starts as the sprite already on islandSprite, but both branches below replace it.
        AlphaSprite sprite = islandSprite.sprite2D;
        if (IslandStatic != null)
        {
            // The container looked up by database id supplies the MapIcon used as the entry's
            // sprite.
            IslandDataContainer dataContainer = GameServerState.Instance.getStaticData().islandContainer(IslandStatic.getDatabaseID());
            islandNameLabel.text = SOLVEDEXLocalization.Instance.getString(islandStatic.getIslandName());

            // The player's core island hides the level label. Other islands fill {LEVEL} in the
            // localized template with teleportLevel, e.g. 12. The braces hold no number, so the
            // regex treats them literally.
            if (islandStatic == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland())
            {
                monsterLevelLabel.gameObject.SetActive(false);
            }
            else
            {
                monsterLevelLabel.text = System.Text.RegularExpressions.Regex.Replace(SOLVEDEXLocalization.Instance.getString("LABEL_ISLAND_TELEPORT_LEVEL"), "{LEVEL}", islandStatic.teleportLevel.ToString());
            }

            sprite = dataContainer.MapIcon;
        }
        else
        {
            sprite = comingSoonSprite;
            islandNameLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_COMING_SOON");
            monsterLevelLabel.gameObject.SetActive(false);
            monstersTeleportedLabel.gameObject.SetActive(false);
        }
        // Sizing runs after the sprite is chosen so the widget bounds and label anchors match the
        // sprite that is shown.
        ResizeToSprite(sprite);

        // For a coming-soon entry this sets an empty string on a label hidden above.
        monstersTeleportedLabel.text = OwnedOfTotalMonsterString();
    }

    /// <summary>
    /// Keeps the sprite's aspect ratio at the current height: a 200x100 rect with height 80 gives
    /// width 160. The root UIWidget then takes that size, and the labels re-anchor to it.
    /// </summary>
    protected virtual void ResizeToSprite(AlphaSprite mapSprite)
    {
        islandSprite.sprite2D = mapSprite;
        islandSprite.width = Mathf.RoundToInt(mapSprite.sprite.rect.width / mapSprite.sprite.rect.height * islandSprite.height);
        UIWidget widget = GetComponent<UIWidget>();
        widget.width = islandSprite.width;
        widget.height = islandSprite.height;
        islandNameLabel.ResetAndUpdateAnchors();
        monsterLevelLabel.ResetAndUpdateAnchors();
        monstersTeleportedLabel.ResetAndUpdateAnchors();
    }

    /// <summary>
    /// Total counts every static monster valid for this island. Owned counts how many of those the
    /// UI player owns there, and only when the player has the island. The result is "owned/total",
    /// e.g. "3/10", or empty with no island.
    /// </summary>
    protected string OwnedOfTotalMonsterString()
    {
        if (IslandStatic != null)
        {
            int islandId = IslandStatic.getDatabaseID();

            List<MonsterStatic> ownedMonsters = GameServerState.Instance.getPlayerOwnedMonsters(GameServerState.Instance.getUIPlayer(), islandId);

            int OwnedMonsters = 0;
            int TotalMonsters = 0;

            List<EntityStatic> entities = GameServerState.Instance.getStaticData().itemsOfType(EntityType.MONSTER);
            foreach (EntityStatic e in entities)
            {
                if (!(e is MonsterStatic))
                {
                    continue;
                }
                MonsterStatic monster = (MonsterStatic)e;

                if (monster.isValidIsland(islandId))
                {
                    TotalMonsters++;

                    if (GameServerState.Instance.hasIsland(islandId))
                    {
                        // Rebuilt for each static monster, so it only stops duplicate copies of
                        // the same monster from counting twice: two owned copies add one.
                        List<int> checkedMonsters = new List<int>();

                        for (int i = 0; i < ownedMonsters.Count; i++)
                        {
                            MonsterStatic ms = ownedMonsters[i];
                            if (ms.getDatabaseID() == monster.getDatabaseID() && !checkedMonsters.Contains(ms.getDatabaseID()))
                            {
                                OwnedMonsters++;
                                checkedMonsters.Add(ms.getDatabaseID());
                            }
                        }
                    }
                }
            }
            return OwnedMonsters + "/" + TotalMonsters;
        }

        return string.Empty;
    }

    /// <summary>
    /// The early return matters because tinting multiplies: enabling scales by 2 and disabling by
    /// 0.5. Alternating calls cancel out, while repeating one state would keep scaling.
    /// </summary>
    public void SetEnabled(bool enabled, bool allowUnavailble = false)
    {
        if (this.enabled == enabled)
            return;

        // Both labels start hidden; the block below shows one again only for a real island.
        unavailableLabel.gameObject.SetActive(false);
        monsterLevelLabel.gameObject.SetActive(false);

        // 2 and 0.5 are reciprocals, so a disable followed by an enable returns colors to their
        // start.
        float colorInt = enabled ? 2f : 0.5f;
        Color c = new Color(colorInt, colorInt, colorInt, 1);

        foreach (UIWidget w in toTint)
        {
            UILabel label = w.GetComponent<UILabel>();
            if (label != null)
            {
                label.effectColor *= c;
                label.color *= c;
            }

            UI2DSprite sprite = w.GetComponent<UI2DSprite>();
            if (sprite != null)
            {
                sprite.color *= c;
            }
        }

        if (IslandStatic != null)
        {
            // allowUnavailble only matters when disabling: a disabled entry then shows the
            // unavailable label in place of the teleport level.
            if (!allowUnavailble || enabled)
            {
                unavailableLabel.gameObject.SetActive(false);
                
                if (IslandStatic == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoreIsland())
                {
                    monsterLevelLabel.gameObject.SetActive(false);
                }
                else
                {
                    monsterLevelLabel.gameObject.SetActive(true);
                }
                // The text is refreshed even when the label stays hidden for the core island.
                monsterLevelLabel.text = System.Text.RegularExpressions.Regex.Replace(SOLVEDEXLocalization.Instance.getString("LABEL_ISLAND_TELEPORT_LEVEL"), "{LEVEL}", IslandStatic.teleportLevel.ToString());
               
            }
            else
            {
                unavailableLabel.gameObject.SetActive(true);
                monsterLevelLabel.gameObject.SetActive(false);
                unavailableLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_ISLAND_UNAVAILABLE");
            }
        }

        this.enabled = enabled;
    }

    /// <summary>
    /// Replaces the top menu with the satellite help menu, opened on this island's monster list
    /// with the island-info tab off. This dereferences IslandStatic, so a coming-soon entry would
    /// throw here.
    /// </summary>
    public virtual void DisplayIslandInfo()
    {
        UIManager.Instance.PopMenu();

        GameObject infoObj = UIManager.Instance.PushMenu("menu_satellite_help");
        SatelliteHelpMenuScript infoScript = infoObj.GetComponent<SatelliteHelpMenuScript>();
        infoScript.Init(IslandStatic.getDatabaseID());
        infoScript.SetVisibleCategory(SatelliteHelpMenuScript.Tabs.MONSTER_LIST);
        infoScript.SetTabActive(SatelliteHelpMenuScript.Tabs.ISLAND_INFO, false);
        infoScript.SetTabActive(SatelliteHelpMenuScript.Tabs.MONSTER_LIST, true);
        infoScript.allowMapMenu = true;
    }

    /// <summary>
    /// Press down halves the tint and release doubles it, so a full press leaves colors as they
    /// were. Unlike SetEnabled, this also scales label gradients.
    /// </summary>
    protected virtual void OnPress(bool isDown)
    {
        if (!enabled)
            return;

        float colorInt = isDown ? 0.5f : 2f;
        Color c = new Color(colorInt, colorInt, colorInt, 1);

        for (int i = 0; i < toTint.Length; i++)
        {
            UIWidget w = toTint[i];
            w.color *= c;
            if (w is UILabel)
            {
                UILabel label = w as UILabel;
                label.effectColor *= c;
                label.gradientTop *= c;
                label.gradientBottom *= c;
            }
        }
    }

    protected virtual void OnClick()
    {
        if (!enabled)
            return;

        // Clicks on a coming-soon entry or on the island already loaded do nothing.
        if (IslandStatic == null || (GameStateManager.Instance.GetCurrentIsland() != null && GameStateManager.Instance.GetCurrentIsland().getDatabaseID() == IslandStatic.getDatabaseID()))
            return;

        Debug.Log("Goto island: " + IslandStatic.getIslandName());

        // Builds an add-island command, applies the best offer to it, and executes only if
        // validation returns VALID. The load below runs either way.
        if (!GameServerState.Instance.hasIsland(IslandStatic.getDatabaseID()))
        {
            GameAddIsland command = GameServerState.Instance.addIsland(IslandStatic.getDatabaseID());
            Offer offer = GameServerState.Instance.findBestOffer(command, false);
            GameServerState.Instance.applyOffer(command, offer);
            var result = GameServerState.Instance.commandValidate(command);
            if (result == Game.Shared.Command.ServerCommand.ValidationCode.VALID)
            {
                GameServerState.Instance.commandExecute(command);
            }
        }

        UIManager.Instance.PopMenu();

        // Crystals are cleared before the scene changes.
        GameServerState.Instance.getPlayerHiddenObjectState().RemoveAllCrystals();

        // The old scene is destroyed and the island loaded only once the screen is obscured. Input
        // stays off from then until the transition completes.
        var transitionOut = new IslandTransition()
        {
            // Delegate for when the screen is completely obscured, i.e. dots are big enough
            OnScreenObscured = delegate
            {
                // Spin up our Game Play scene
                GameStateManager.Instance.SetInputEnabled(false);
                if (GameStateManager.Instance.activeSceneRoot != null)
                {
                    GameObject.Destroy(GameStateManager.Instance.activeSceneRoot);
                }
                GameStateManager.Instance.LoadIsland(IslandStatic.getDatabaseID(), true);
            },
            // Delegate for when the transition completes
            OnTransitionComplete = delegate
            {
                GameStateManager.Instance.SetInputEnabled(true);
            }
        };
        TransitionKit.instance.transitionWithDelegate(transitionOut);
    }
}
