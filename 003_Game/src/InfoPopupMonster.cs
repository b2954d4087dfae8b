/*
 * Monster info popup that adds the egg sprite, a beds count and the monster's genes. Awake makes
 * one gene entry for every gene in static data and parks it under geneStorage. Each DisplayEntity
 * moves every entry back to storage, then moves only the shown monster's genes into the grid in
 * sorted order.
 */
using Game;
using Game.Shared;
using System.Collections.Generic;
using UnityEngine;

public class InfoPopupMonster : InfoPopupPurchasable
{
    public GameObject genePrefab;
    public UILabel bedsLabel;

    public UIGrid grid;

    public GameObject geneStorage;
    /// <summary>
    /// Maps each gene to its pre-built entry, so entries are reused and never rebuilt.
    /// </summary>
    private Dictionary<MonsterGene, GameObject> geneDictionary;

    private void Awake()
    {
        geneDictionary = new Dictionary<MonsterGene, GameObject>();
        foreach (MonsterGene entry in GameServerState.Instance.getStaticData().monsterGeneList())
        {
            GameObject geneTemp = NGUITools.AddChild(geneStorage, genePrefab);
            GeneEntryScript script = geneTemp.GetComponent<GeneEntryScript>();
            script.Init(entry);
            geneDictionary.Add(entry, geneTemp);
        }

    }

    public override void DisplayEntity(EntityStatic entityStatic)
    {
        base.DisplayEntity(entityStatic);

        // Reparenting removes the child from the grid, so childCount falls and the loop ends with
        // the grid empty.
        while (grid.transform.childCount > 0)
        {
            grid.transform.GetChild(0).transform.parent = geneStorage.transform;
        }

        // For entities that are not monsters, the grid is left empty and the base icon and name
        // remain.
        if (entityStatic is MonsterStatic)
        {
            MonsterStatic monsterStatic = entityStatic as MonsterStatic;
            // The egg sprite replaces the icon the base popup loaded.
            entitySprite.sprite2D = monsterStatic.Egg;
            bedsLabel.text = UnityCommon.Singleton.SingletonBehaviour<SOLVEDEXLocalization>.Instance.getString("STAT_TITLE_BEDS") + ": " + monsterStatic.getBeds().ToString();

            List<MonsterGene> monsterGeneList = monsterStatic.getSortedGenes();
            for (int i = 0; i < monsterGeneList.Count; ++i)
            {
                MonsterGene gene = monsterGeneList[i];
                GameObject geneTemp;
                // Genes with no pre-built entry are skipped.
                if (geneDictionary.TryGetValue(gene, out geneTemp))
                {
                    geneTemp.transform.parent = grid.transform;
                }

            }

            // Lays out the genes just moved into the grid.
            grid.Reposition();
        }

    }
}
