/*
 * A satellite entry for the zodiac island that shows a free-roll notice or a dice count, plus a
 * gaze button that opens the zodiac charts. Init overrides the base without calling it, so it sets
 * toTint and IslandStatic itself. It needs a non-null island and an active scene root.
 */
using Game;
using Sirenix.OdinInspector;
using UnityCommon.Singleton;
using UnityEngine;
public class ZodiacSatelliteEntry : MapSatelliteEntry
{
    [ShowInInspector]
    public UIButton gazeButton;

    [ShowInInspector]
    [SerializeField]
    protected UILabel zodiacDiceLabel;

    [ShowInInspector]
    [SerializeField]
    protected UIWidget zodiacDetails;

    [ShowInInspector]
    [SerializeField]
    protected UI2DSprite zodiacDiceSwirl;
    public override void Init(IslandStatic islandStatic)
    {
        toTint = new UIWidget[] { islandSprite, monstersTeleportedLabel, infoButton };
        base.IslandStatic = islandStatic;

        // Unlike the base, this has no null check, so a null island throws here.
        IslandDataContainer dataContainer = GameServerState.Instance.getStaticData().islandContainer(base.IslandStatic.getDatabaseID());


        // A daily spin shows the free-roll text and hides the dice details. Otherwise the details
        // show the count, e.g. "x 3", and the swirl appears only when spins is above zero.
        bool dailySpin = GameServerState.Instance.hasDailySpin();

        EntityStatic spin = GameServerState.Instance.getStaticData().getPlayerStaticState().getSpinnerSpin();
        long spins = GameServerState.Instance.getPlayerInventory().count(spin.getDatabaseID());

        if (dailySpin)
        {
            monsterLevelLabel.gameObject.SetActive(true);
            monsterLevelLabel.text = SOLVEDEXLocalization.Instance.getString("LABEL_FREE_ROLL");
            zodiacDetails.gameObject.SetActive(false);
        }
        else
        {
            zodiacDetails.gameObject.SetActive(true);
            zodiacDiceLabel.text = string.Format("x {0}", spins);

            monsterLevelLabel.gameObject.SetActive(false);

            zodiacDiceSwirl.gameObject.SetActive(spins > 0);
        }
        
        ResizeToSprite(dataContainer.MapIcon);

        monstersTeleportedLabel.text = base.OwnedOfTotalMonsterString();

        // While visiting, gaze and details are hidden. Otherwise gaze is disabled if the active
        // scene root already holds the ZodiacMiniGame.
        if (GameServerState.Instance.isVisiting())
        {
            gazeButton.gameObject.SetActive(false);
            zodiacDetails.gameObject.SetActive(false);
        }
        else if (GameStateManager.Instance.activeSceneRoot.GetComponent<ZodiacMiniGame>() != null)
        {
            gazeButton.isEnabled = false;
        }
    }

    /// <summary>
    /// After the base resize, every widget under zodiacDetails, including inactive ones, is
    /// re-anchored so it follows the new entry size.
    /// </summary>
    protected override void ResizeToSprite(AlphaSprite mapSprite)
    {
        base.ResizeToSprite(mapSprite);

        foreach (UIWidget w in zodiacDetails.GetComponentsInChildren<UIWidget>(true))
        {
            w.ResetAndUpdateAnchors();
        }
    }

    /// <summary>
    /// Closes every menu before loading the zodiac charts scene.
    /// </summary>
    public void Gaze()
    {
        UIManager.Instance.PopAll();
        GameStateManager.Instance.LoadZodiacCharts();
    }

    /// <summary>
    /// Same steps as the base version: replaces the top menu with the help menu on this island's
    /// monster list.
    /// </summary>
    public override void DisplayIslandInfo()
    {
        UIManager.Instance.PopMenu();

        GameObject infoObj = UIManager.Instance.PushMenu("menu_satellite_help");
        SatelliteHelpMenuScript infoScript = infoObj.GetComponent<SatelliteHelpMenuScript>();
        infoScript.Init(base.IslandStatic.getDatabaseID());
        infoScript.SetVisibleCategory(SatelliteHelpMenuScript.Tabs.MONSTER_LIST);
        infoScript.SetTabActive(SatelliteHelpMenuScript.Tabs.ISLAND_INFO, false);
        infoScript.SetTabActive(SatelliteHelpMenuScript.Tabs.MONSTER_LIST, true);
        infoScript.allowMapMenu = true;
    }
}
