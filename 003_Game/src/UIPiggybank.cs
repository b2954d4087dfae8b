/*
 * Piggybank structure whose menu receives a pending mail and attachment id, which are cleared
 * after being handed over so a later opening starts without them. While nothing is queued, its
 * selection uses the selected context.
 */
using System;
using Game;
using Game.Shared;
using Game.Shared.Command;
using Sirenix.OdinInspector;
using UnityCommon.Singleton;
using UnityEngine;

public class UIPiggybank : UIStructure
{
    public override UIStructure.StructureType StructType
    {
        get
        {
            return StructureType.Piggybank;
        }
    }

    [ShowInInspector]
    public LevelAnimation openAnim;

    public string collectMailId;
    public string collectAttachmentId;

    #region Menu
    /// <summary>
    /// The ids are copied to the menu after Init and then reset to null.
    /// </summary>
    protected override void DisplayMenu()
    {
        activeMenu = UIManager.Instance.PushMenu("menu_piggybank");

        PiggybankMenuScript menu = activeMenu.GetComponent<PiggybankMenuScript>();

        menu.target = this;
        menu.Init();
        menu.mailId = this.collectMailId;
        menu.attachmentId = this.collectAttachmentId;
        collectMailId = null;
        collectAttachmentId = null;
    }

    protected override ContextStatic SelectedContext()
    {
        CraftingProgress progress;
        GameServerState.Instance.craftingProgress(this.InstanceItem, out progress);

        // Zero queued items gives the selected context; any queued item, finished or not, gives
        // the active one.
        return (progress.queued == 0) ? this.selectedContext : this.activeContext;
    }
    #endregion
}
