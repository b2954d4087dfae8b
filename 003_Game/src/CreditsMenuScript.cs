/*
 * Builds a credits list and scrolls it automatically. Start fills an NGUI table from the inspector
 * entries, choosing a prefab for each entry type through entryTypeLookup, and then records the
 * start time. Update drives the scroll bar from elapsed time. When the bar reaches the end, Update
 * pops the menu and runs a server command. The context bar is hidden in Start and shown again in
 * Pop.
 */
using Game;
using UnityCommon.Util;
using Game.Shared.Command;
using Game.Shared;
using System;
using Sirenix.OdinInspector;
using UnityCommon.Singleton;
using UnityEngine;

public class CreditsMenuScript : MenuScript
{
    [ShowInInspector]
    public GameObject blankSpacePrefab;
    /// <summary>
    /// Seconds the scroll bar takes to go from 0 to 1. The inspector range keeps it at 1 or more,
    /// so Update does not divide by zero.
    /// </summary>
    [ShowInInspector, Range(1, 200)]
    public int scrollTime;
    [ShowInInspector]
    public UITable table;
    [ShowInInspector]
    public UIScrollBar scrollBar;

    [SerializeField, ShowInInspector]
    public EntryTypeLookup entryTypeLookup;
    /// <summary>
    /// A concrete serializable subclass of the generic UDictionary, so the type-to-prefab map can
    /// be edited in the inspector.
    /// </summary>
    [Serializable]
    public class EntryTypeLookup : UDictionary<CreditEntry.EntryType, GameObject> { }

    [Serializable]
    public class CreditEntry
    {
        public EntryType entryType;
        [ShowInInspector, ShowIf("IsLabel"), Localization.QUANEROKey(typeof(string))]
        public string name;
        [ShowInInspector, ShowIf("IsSprite")]
        public AlphaSprite sprite;
        [ShowInInspector, ShowIf("IsSprite")]
        public int width;
        [ShowInInspector, ShowIf("IsSprite")]
        public int height;

        /// <summary>
        /// The ShowIf attributes refer to this method and IsSprite by name. Populate uses the same
        /// checks to decide whether to fill a label or a sprite.
        /// </summary>
        public bool IsLabel()
        {
            return entryType == EntryType.Header || entryType == EntryType.Subheader || entryType == EntryType.Entry;
        }

        public bool IsSprite()
        {
            return entryType == EntryType.Sprite;
        }

        public enum EntryType
        {
            Header,
            Subheader,
            Entry,
            Sprite
        }
    }

    [SerializeField, ShowInInspector]
    protected CreditEntry[] entries;

    private float startTime;

    protected override void Start()
    {
        base.Start();
        ScaleToScreen();
        Populate();

        // Taken after Populate, so the timer starts once the table is built.
        startTime = Time.time;

        // turn off for this menu
        UIManager.Instance.hud.contextbar_.Hide();
    }

    void Update()
    {
        // With scrollTime 60, 30 seconds in gives 0.5 and 60 seconds gives 1, which ends the
        // credits.
        float val = ((Time.time - startTime) / scrollTime);
        scrollBar.value = val;

        // Only this end-of-scroll path runs the command below. A touch closes the menu without it.
        if (scrollBar.value >= 1)
        {
            UIManager.Instance.PopSpecificMenu(this.gameObject);

            Game.Shared.Command.GameFreeQuestEvent questEvent = GameServerState.Instance.freeQuestEvent(35);
            Offer offer = GameServerState.Instance.findBestOffer(questEvent);
            GameServerState.Instance.applyOffer(questEvent, offer);
            ServerCommand.ValidationCode code = GameServerState.Instance.commandValidate(questEvent);
            if (code == ServerCommand.ValidationCode.VALID)
            {
                GameServerState.Instance.commandExecute(questEvent);
            }
        }
    }

    private void Populate()
    {
        // add blank space to the top
        NGUITools.AddChild(table.gameObject, blankSpacePrefab);

        for (int i = 0; i < entries.Length; i++)
        {
            CreditEntry entry = entries[i];
            // An entry whose type has no prefab in the lookup is skipped.
            if (entryTypeLookup.ContainsKey(entry.entryType))
            {
                GameObject entryObject = NGUITools.AddChild(table.gameObject, entryTypeLookup[entry.entryType]);
                if (entry.IsLabel())
                {
                    entryObject.GetComponent<UILabel>().text = SOLVEDEXLocalization.Instance.getString(entry.name);
                }
                else if (entry.IsSprite())
                {
                    UI2DSprite sprite = entryObject.GetComponent<UI2DSprite>();
                    sprite.sprite2D = entry.sprite;
                    // The entry's size replaces the prefab's size only when both values are
                    // positive.
                    if (entry.width > 0 && entry.height > 0)
                    {
                        sprite.width = entry.width;
                        sprite.height = entry.height;
                    }
                }
            }
        }

        // add blank space to the bottom
        NGUITools.AddChild(table.gameObject, blankSpacePrefab);

        table.Reposition();
    }

    protected override void cameraScroller_TouchPassed()
    {
        UIManager.Instance.PopSpecificMenu(gameObject);
    }

    public override void Pop()
    {
        base.Pop();
        TransitionComplete();

        UIManager.Instance.hud.contextbar_.Show();
    }
}
