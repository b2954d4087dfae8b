/*
 * Shows one island row in the teleport list. Init counts the given monsters whose level is at
 * least the island's teleport level and shows that count. It also shows the island icon, its
 * localized name and a level text, and keeps the island and the monster list. Pressed passes
 * those, plus the row itself, to EntrySelected listeners. SetSelected swaps the backing color and
 * toggles the button.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Game;
using UnityEngine;

public class TeleportIslandEntry : MonoBehaviour
{
    public UI2DSprite islandSprite;
    public UI2DSprite notificationBacking;
    public UI2DSprite backing;

    public UILabel islandName;
    public UILabel notificationLabel;
    public UILabel levelLabel;

    public Color idleColor;
    public Color selectedColor;

    public delegate void EntrySelectedDelegate(EntrySelectedArgs args);
    public event EntrySelectedDelegate EntrySelected;
    
    public class EntrySelectedArgs : System.EventArgs
    {
        public TeleportIslandEntry selectedEntry;
        public List<Monster> monsters;
        public IslandStatic islandStatic;
    }

    private IslandStatic islandStatic;
    private List<Monster> monsters;

    public IslandStatic IslandStatic
    {
        get { return islandStatic; }
    }
    
    public void Init(IslandStatic islandStatic, List<Monster> monsters)
    {
        this.monsters = monsters;
        name = islandStatic.name;

        // Example: with teleportLevel 5 and monster levels 3, 5 and 8, the count is 2, because
        // equality qualifies.
        int monstersAbleFight = 0;

        for(int i = 0; i < monsters.Count; i++)
        {
            if(monsters[i].getLevel() >= islandStatic.teleportLevel)
            {
                monstersAbleFight++;
            }
        }

        notificationLabel.text = monstersAbleFight.ToString();

        IslandDataContainer container = GameServerState.Instance.getStaticData().islandContainer(islandStatic.getDatabaseID());
        this.islandStatic = islandStatic;
        this.islandSprite.sprite2D = container.Icon;
        islandName.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(islandStatic.getIslandName());

        string levelString = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_TELEPORT_ENTRY_MONSTER_LEVEL");
        // Regex.Replace swaps every occurrence of the placeholder in the localized text for the
        // level, so level 10 turns "Level {TELEPORT_MONSTER_LEVEL}+" into "Level 10+".
        Regex regex = new Regex("{TELEPORT_MONSTER_LEVEL}");
        levelString = regex.Replace(levelString, islandStatic.teleportLevel.ToString());
        levelLabel.text = levelString;
    }

    public void Pressed()
    {
        if (EntrySelected != null)
        {
            EntrySelectedArgs args = new EntrySelectedArgs();
            args.monsters = monsters;
            args.islandStatic = islandStatic;
            args.selectedEntry = this;
            // The list it passes out is the same instance given to Init, not a copy.
            EntrySelected.Invoke(args);
        }
    }

    public void SetSelected(bool selected)
    {
        // The UIButton is turned off while the row is selected and back on when it is deselected.
        GetComponent<UIButton>().enabled = !selected;
        backing.color = selected ? selectedColor : idleColor;
    }
}
