/*
 * Represents one leaderboard row. SetDetails stores the entry and reads an island id from the
 * entry's meta text, falling back to the core island when that gives 0. It then shows the rank,
 * the player's display name (or a localized placeholder when it is empty) and the localized island
 * name. VisitIsland and VisitMarket pass the row to their listeners.
 */
using Game.Shared;
using UnityEngine;

public class TopIslandEntry : MonoBehaviour
{
	public UILabel usernameLabel;
	public UILabel rankLabel;
	public UILabel islandLabel;

    private LeaderboardDataBase.Entry entry;
    private int islandId;

	public delegate void OnVisitIslandDelegate(TopIslandEntry entry);
	public event OnVisitIslandDelegate OnVisitIsland;

	public delegate void OnVisitMarketDelegate(TopIslandEntry entry);
	public event OnVisitMarketDelegate OnVisitMarket;

	public LeaderboardDataBase.Entry Entry
	{
		get
		{
			return entry;
		}
	}

    public int IslandId
    {
        get { return islandId; }
    }

	public void SetDetails(LeaderboardDataBase.Entry entry, int rank)
	{
        this.entry = entry;

        // TryParse leaves 0 when parsing fails, so null, empty or non-numeric meta such as "abc"
        // falls back to the core island, as does "0". A value like "12" gives island 12.
        int.TryParse(entry.meta, out islandId);

        if (islandId == 0)
        {
            islandId = GameServerStateBase.coreIsland().getDatabaseID();
        }

		rankLabel.text = rank.ToString();
        usernameLabel.text = string.IsNullOrEmpty(entry.player.getDisplayName()) ? UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("LABEL_NEW_PLAYER") : entry.player.getDisplayName();
        islandLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString(Game.GameServerState.Instance.getStaticData().island(islandId).getIslandName());
	}

	public void VisitIsland()
	{
		if(OnVisitIsland != null)
		{
			OnVisitIsland.Invoke(this);
		}
	}

	public void VisitMarket()
	{
		if(OnVisitMarket != null)
		{
			OnVisitMarket.Invoke(this);
		}
	}
}
