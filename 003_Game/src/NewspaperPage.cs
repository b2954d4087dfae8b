/*
 * Fills one newspaper page. Init stores the menu, listings and optional native ad, then Populate
 * returns the previous entries to the menu. It then takes an entry object from the menu for each
 * listing and wires its selection and scrolling to the menu. An ad, when present, is placed after
 * the third listing, under nativeAdWidget rather than in the grid.
 */
using Game;
using Game.Shared.Command;
using Market;
using System.Collections.Generic;
using UnityCommon;
using UnityEngine;

public class NewspaperPage : MonoBehaviour
{
	public UIGrid topGrid;
	public UIGrid bottomGrid;
	public GameObject nativeAdWidget;

	NewspaperMenuScript newspaperMenu;
	List<PaperListing> listings;
	ads.NativeAd nativeAd;
    const int NATIVE_AD_POSITION = 3;

	public void Init(NewspaperMenuScript parent, List<PaperListing> listings, ads.NativeAd nativeAd)
	{
		newspaperMenu = parent;
		this.listings = listings;
		this.nativeAd = nativeAd;
		Populate(listings);
	}

	void Populate(List<PaperListing> listings)
	{
		// The loop ends only if DismissNewspaperEntry detaches the child from topGrid; otherwise
		// the child count never drops.
		while (topGrid.transform.childCount > 0)
		{
			newspaperMenu.DismissNewspaperEntry(topGrid.transform.GetChild(0).GetComponent<NewspaperEntry>());
		}

		if (nativeAd == null)
		{
			// Without an ad, the top grid holds at most three entries per row.
			topGrid.maxPerLine = 3;
		}

		int i = 0;
		foreach (PaperListing listing in listings)
		{
			// With five listings the ad is created just before the fourth; with exactly three it
			// is created after the loop; with fewer than three no ad is created.
			if (i == NATIVE_AD_POSITION)
			{
				CreateNativeAd();
			}

			GameObject newEntry = newspaperMenu.RetrieveNewspaperEntry();
			newEntry.transform.parent = topGrid.transform;

			NewspaperEntry entry = newEntry.GetComponent<NewspaperEntry>();
			entry.Init(listing);
			entry.ElementSelected += new NewspaperEntry.ElementSelectedDelegate(newspaperMenu.NewspaperEntry_ElementSelected);
			entry.GetComponent<UIDragScrollView>().scrollView = newspaperMenu.pageClippingPanel.GetComponent<UIScrollView>();
			i++;
		}

		if (i == NATIVE_AD_POSITION)
		{
			CreateNativeAd();
		}

		topGrid.Reposition();
		bottomGrid.Reposition();
	}

	/// <summary>
	/// Anchors the ad to nativeAdWidget with fixed left and right offsets. An impression is sent
	/// only when the local ad data holds no native ad, and this ad is then cached there.
	/// </summary>
	private void CreateNativeAd()
	{
		if (nativeAd != null)
		{
			GameObject newAd = newspaperMenu.RetrieveNewspaperNativeAd();
			newAd.transform.parent = nativeAdWidget.transform;

			NewspaperEntryNativeAd adEntry = newAd.GetComponent<NewspaperEntryNativeAd>();

			adEntry.GetComponent<UIDragScrollView>().scrollView = newspaperMenu.pageClippingPanel.GetComponent<UIScrollView>();

			adEntry.GetComponent<UIWidget>().SetAnchor(nativeAdWidget.transform);
			adEntry.GetComponent<UIWidget>().leftAnchor.absolute = -45;
			adEntry.GetComponent<UIWidget>().rightAnchor.absolute = -75;

			adEntry.Init(nativeAd);

			if (Game.GameServerState.Instance.getLocalAdData().NativeAd == null)
			{
				ads.UnityAdManager.SendImpression(nativeAd);
			}
			Game.GameServerState.Instance.getLocalAdData().CacheNativeAd(nativeAd);
		}
	}

}
