/*
 * Fills an island panel with its map icon, localized name and description. Init runs only once per
 * component. For the zodiac island, the satellite section is hidden and the description grows into
 * that space.
 */
using Game;
using UnityEngine;

public class SatelliteIslandInfo : MonoBehaviour
{
	public UI2DSprite islandSprite;

	public UILabel islandName;

	public UILabel islandDesc;

	public GameObject satelliteInfo;

	private bool initialized;

	private int islandId = -1;

	public void SetIslandId(int islandId)
	{
		this.islandId = islandId;
	}

	public void Init(int islandId)
	{
		if (initialized)
		{
			return;
		}

		this.islandId = islandId;
		// An islandId of -1 means the island currently loaded.
		IslandStatic island = this.islandId == -1 ? GameStateManager.Instance.GetCurrentIsland().IslandInfo : Game.GameServerState.Instance.getStaticData().island(islandId);
		IslandDataContainer container = Game.GameServerState.Instance.getStaticData().islandContainer(island.getDatabaseID());

		if (island == Game.GameServerState.Instance.getStaticData().getPlayerStaticState().getZodiacIsland())
		{
			satelliteInfo.gameObject.SetActive(false);

			// The height of the hidden satellite block is measured and added to the description
			// label's height.
			var bounds = NGUIMath.CalculateRelativeWidgetBounds(satelliteInfo.transform, satelliteInfo.transform, true, true);
			islandDesc.height += (int)bounds.size.y;
		}

		islandSprite.sprite2D = container.MapIcon;
		islandName.text = SOLVEDEXLocalization.Instance.getString(island.getIslandName());
		islandDesc.text = SOLVEDEXLocalization.Instance.getString(island.getIslandDescription());

		// Set last, so later Init calls with any id are ignored.
		initialized = true;
	}
}
