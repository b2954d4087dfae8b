using System.Collections.Generic;
using Game;
using Game.Shared;

/// <summary>
/// One monster of the catalogue with the islands it can live on; each island entry carries the
/// monster's per-island data for that island.
/// </summary>
public class MonsterDataContainer : DatabaseIDHolder
{
    public class IslandEntry
    {
        public IslandStaticDbRef island = new IslandStaticDbRef();

        public MonsterIslandDataStatic data;

        public IslandEntry()
        {
        }

        public IslandEntry(IslandStatic island, MonsterIslandDataStatic data)
        {
            this.island = new IslandStaticDbRef(island);
            this.data = data;
        }
    }

    public MonsterStatic MonsterInfo;

    public List<IslandEntry> IslandData = new List<IslandEntry>();

    public MonsterDataContainer()
    {
    }

    public MonsterDataContainer(MonsterStatic monsterInfo)
    {
        MonsterInfo = monsterInfo;
    }

    public int getDatabaseID()
    {
        return MonsterInfo.getDatabaseID();
    }
}
