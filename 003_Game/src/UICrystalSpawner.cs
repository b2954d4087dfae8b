/*
 * Spawns crystal hidden objects near a spawner structure. It keeps the count of crystals already
 * spawned and, each Tick, reads the spawner's timer from the structure's crafting-queue data,
 * spawning one crystal for each count the timer has gained. Each spawn picks a valid placement on
 * the structure's island and grid, records the crystal in the player's hidden-object state, and
 * syncs game objects so only crystals on the current island have one. ForceSpawnCrystal polls
 * until a force-spawn command is valid, runs it, and flags the next spawn to use the fixed
 * placement index.
 */
using System.Collections;
using UnityEngine;
using Game.Shared;
using Game.Shared.Command;

public class UICrystalSpawner : UIStructure 
{
    /// <summary>
    /// Forced spawns use this placement index, or the last placement when the list holds 10 entries
    /// or fewer.
    /// </summary>
    private const int FIXED_SPAWN_INDEX = 10;
    private Game.Shared.LimitedCollectionTimer spawnTimer;
    /// <summary>
    /// Number of crystals already spawned by this component, compared against the timer's count
    /// each Tick.
    /// </summary>
    private int amountSpawned;
    private int[] specialData;
    private Game.Structure spawningStructure;
    /// <summary>
    /// Set just before a force-spawn command runs, and cleared by the next SpawnCrystal call that
    /// finds placements.
    /// </summary>
    private bool forceSpawned;


    public override UIStructure.StructureType StructType
    {
        get { return UIStructure.StructureType.HiddenObjSpawner; }
    }

    public override void InitOnGrid()
    {
        base.InitOnGrid();

        spawningStructure = (Game.Structure)Game.GameServerState.Instance.findItemInstanceUIPlayer(InstanceId);
        spawnTimer = Game.GameServerState.Instance.resultsCrystalSpawner(InstanceItem as Game.Structure);
        // Crystals the timer already counts are spawned once at setup, so the display matches the
        // saved state.
        amountSpawned = spawnTimer.currentCount(Game.GameServerState.Instance.getTime());
        forceSpawned = false;
        for (int i = 0; i < amountSpawned; i++)
        {
            SpawnCrystal();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void Tick()
    {
        specialData = spawningStructure.craftingQueue.internalGetSpecializedData();
        // The timer state is reloaded from the structure's queue data every tick before counting,
        // so it follows changes made by executed commands.
        spawnTimer.read(specialData);

        int currentAmountSpawned = spawnTimer.currentCount(Game.GameServerState.Instance.getTime());

        if (currentAmountSpawned != amountSpawned)
        {
            // Only increases spawn crystals: a count going from 2 to 5 spawns three. A drop spawns
            // nothing and just lowers the stored count.
            for (int i = 0; i < currentAmountSpawned - amountSpawned; i++)
            {
                SpawnCrystal();
            }

            amountSpawned = currentAmountSpawned;
        }
    }

    void SpawnCrystal()
    {
        Game.HiddenObjectState state = Game.GameServerState.Instance.getPlayerHiddenObjectState();

        var validPlacements = state.getValidCrystalPlacements(Game.GameServerState.Instance.getStaticData().island(spawningStructure.getIslandDatabaseID()), spawningStructure.getGridId(), null);

        // With no valid placements nothing is spawned, and a pending forced spawn stays flagged.
        if (validPlacements.Count > 0)
        {
            Game.GeneralInitialEntityPlacement placement;
            if(forceSpawned)
            {
                placement = validPlacements[Mathf.Min(FIXED_SPAWN_INDEX, validPlacements.Count - 1)];
                forceSpawned = false;
            }
            else
            {
                // Normal spawns pick a placement at random using the hidden-object state's UI
                // random generator.
                placement = validPlacements[state.getUIRng().rand(validPlacements.Count)];
            }
            state.SpawnCrystal(Game.GameServerState.Instance.getStaticData().island(spawningStructure.getIslandDatabaseID()), Game.GameServerState.Instance.getPlayerLevel(), Game.GameServerState.Instance.getTime(), spawningStructure.getGridId(), placement, null);
            CreateGameObject(state);
        }
    }

    void CreateGameObject(Game.HiddenObjectState hiddenObjectState)
    {

        // Every active hidden object is checked, not just the new one: objects on other islands
        // lose their game object, and objects on the current island without one get it created.
        for (int i = 0; i < hiddenObjectState.ActiveHiddenObjects.Count; i++)
        {
            Game.HiddenObject hiddenObject = hiddenObjectState.ActiveHiddenObjects[i];

            if (hiddenObject.island.getDatabaseID() != GameStateManager.Instance.GetCurrentIsland().getDatabaseID())
            {
                if (hiddenObject.go)
                {
                    Destroy(hiddenObject.go);
                }
            }
            else if (hiddenObject.go == null)
            {
                hiddenObject.go = hiddenObjectState.CreateCrystalGameObject(hiddenObject, spawningStructure);
            }
        }
    }

    IEnumerator WaitForSpawnCommand()
    {
        Game.Shared.Command.GameHiddenObjForceSpawn command =
            Game.GameServerState.Instance.hiddenObjSpawn(spawningStructure.getIslandDatabaseID(), spawningStructure);

        // The command is checked again once per frame until it becomes valid, and it never times
        // out.
        while (!Game.GameServerState.Instance.isValidCommand(command, false))
        {
            yield return null;
        }

        // The flag is set before execution so that the spawn caused by the command takes the fixed
        // placement.
        forceSpawned = true;
        Game.GameServerState.Instance.commandExecute(command);
    }

    public void ForceSpawnCrystal()
    {
        StartCoroutine(WaitForSpawnCommand());
    }
}
