/*
 * A debug menu that lists every offer in the static data. Init adds one entry per offer to the
 * grid, links each entry's drag to the scroll view, and repositions the grid once all entries are
 * added. Pop only completes the transition, and CloseMenu pops the top menu.
 */
using System.Collections.Generic;
using UnityEngine;
using Game;
using Game.Shared;

public class OffersMenuDebugScript : MenuScript
{
    public GameObject offerEntryPrefab;
    public UIGrid grid;
    public UIScrollView scrollView;

    public override void Init()
    {
        var offers = new List<Offer>();
        offers.AddRange(GameServerState.Instance.getStaticData().offerList().Values);
        
        foreach (var offer in offers)
        {
            var instance = NGUITools.AddChild(grid.gameObject, offerEntryPrefab);
            var offerEntry = instance.GetComponent<OfferEntryDebug>();
            offerEntry.GetComponent<UIDragScrollView>().scrollView = scrollView;
            offerEntry.Init(offer);
        }

        grid.Reposition();
    }

    public override void Pop()
    {
        TransitionComplete();
    }

    public override void CloseMenu()
    {
        UIManager.Instance.PopMenu();
    }
}
