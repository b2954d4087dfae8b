/*
 * Drives one monster row in a breeding list. Init fills the labels, icon and gene children from a
 * UIMonster and subscribes to the row's draggable sprite. Grabbing the sprite swaps its icon for
 * the monster's egg, may spawn smoke and raises EntryGrabbed. Dropping it raises EntryDropped, and
 * returning it to its slot restores the icon. SetActive greys or restores every widget by shifting
 * colours, and uses the active flag so that each change of state is applied once.
 */
using System;
using System.Collections.Generic;
using Game;

using UnityEngine;
using UnityCommon.Singleton;

public class BreedingEntry : MonoBehaviour {
    public UI2DSprite mainFrame;
    public UI2DSprite backing;
    public UILabel monsterName;
    public UILabel monsterSpecies;
    public DraggableUIElement dropSprite;
    
    public GameObject genePrefab;
    public UIGrid geneGrid;

    public UILabel monsterLevelLabel;
    public UI2DSprite monsterLevelFrame;
    public UI2DSprite monsterLevelBacking;

    public GameObject smokeParticlePrefab;
    
    UIDragScrollView dragScrollView;

    UIMonster referenceMonster;
    
    int staticMonsterId;
    
    /// <summary>
    /// Starts true, so the SetActive(true, false) call in Init shifts no colours; the first shift
    /// happens when the row goes inactive.
    /// </summary>
    bool active = true;

    public delegate void EntryGrabbedDelegate(BreedingEntry entry);
    public event EntryGrabbedDelegate EntryGrabbed;

    public delegate void EntryDroppedDelegate(BreedingEntry entry);
    public event EntryDroppedDelegate EntryDropped;

    public int StaticMonsterId {
        get { return staticMonsterId; }
    }

    public UIMonster ReferenceMonster {
        get { return referenceMonster; }
    }

    public DraggableUIElement DraggableUIElement {
        get { return dropSprite; }
    }
    
    void Awake() {
        dragScrollView = GetComponent<UIDragScrollView>();
    }

    public void Init(MenuScript parent, UIScrollView scrollView, UIMonster monster) {
        referenceMonster = monster;
        monsterName.text = (monster.InstanceItem as Game.Monster).getName();

        // The object is renamed to the static data name, then a hyphen, then the monster's own
        // name.
        name = string.Format("{0}-{1}", name = monster.InstanceItem.getStaticData().name, monsterName.text);

        monsterSpecies.text = SOLVEDEXLocalization.Instance.getString(monster.Name);
        // The chained assignment points both the row's and the drop sprite's drag scroll views at
        // the same scroll view, so dragging either one scrolls the list.
        dragScrollView.scrollView = dropSprite.GetComponent<UIDragScrollView>().scrollView = scrollView;
        monsterLevelLabel.text = monster.InstanceItem.getLevel().ToString();

        UI2DSprite sprite = dropSprite.GetComponent<UI2DSprite>();
        sprite.load(((MonsterStatic)monster.EntityStatic).IconRef);
        
        if (monster.InstanceItem.getStaticData().getType() == Game.Shared.EntityType.MONSTER) {
            MonsterStatic monsterStatic = (MonsterStatic)monster.InstanceItem.getStaticData();
            List<Game.Shared.MonsterGene> genes = monsterStatic.getSortedGenes();

            // Genes are added in the order getSortedGenes returns, and SetActive later tints each
            // child's GeneEntryScript.
            foreach (Game.Shared.MonsterGene gene in genes) {
                GameObject newGene = NGUITools.AddChild(geneGrid.gameObject, genePrefab);
                GeneEntryScript newGeneInfo = newGene.GetComponent<GeneEntryScript>();
                newGeneInfo.Init(gene);
            }
        }

        SetActive(true, false);

        dropSprite.ElementDropped += new System.EventHandler(dropSprite_ElementDropped);
        dropSprite.ElementGrabbed += new System.EventHandler(dropSprite_ElementGrabbed);
        dropSprite.ElementReturnedToOrigin += new DraggableUIElement.ElementReturnedToOriginDelegate(dropSprite_ElementReturnedToOrigin);
    }

    void dropSprite_ElementDropped(object sender, EventArgs args) {
        if (EntryDropped != null) {
            EntryDropped(this);
        }
    }

    void dropSprite_ElementGrabbed(object sender, EventArgs args) {
        SetActive(true, false);

        dropSprite.GetComponent<UI2DSprite>().sprite2D = (referenceMonster.InstanceItem.getStaticData() as MonsterStatic).Egg;
        
        //particle system
        if (Vector3.Distance(transform.InverseTransformPoint(dropSprite.transform.position), dropSprite.LocalOrigin) < 1.0f) { 
            // Smoke spawns only when the sprite is still within one unit of its local origin,
            // measured in this row's local space.
            UIParticleManager.Instance.SpawnParticleSystem(smokeParticlePrefab, dropSprite.gameObject);
        }
            
        if (EntryGrabbed != null) {
            EntryGrabbed(this);
        }
    }

    void dropSprite_ElementReturnedToOrigin(DraggableUIElement sender) {
        // The icon is restored only when the sprite is back under its original parent MParent.
        if (dropSprite.transform.parent == dropSprite.MParent) {
            dropSprite.GetComponent<UI2DSprite>().load(referenceMonster.InstanceItem.getStaticData().IconRef);
            SetActive(true, false);
        }
    }

    public UIMonster GetMonster() {
        return referenceMonster;
    }

    public void SetActive(bool active, bool droppedOnSurface) {
        // This is a grey offset of 0.5 with zero alpha. It is added on activating and negated then
        // added on deactivating, so a round trip restores the colours and alpha never changes.
        Color newColor = new Color(0.5f, 0.5f, 0.5f, 0f);

        if(!active)
            newColor *= -1;

        if (active != this.active) {
            mainFrame.color += newColor;
            backing.color += newColor;

            monsterLevelLabel.color += newColor;
            monsterLevelFrame.color += newColor;
            monsterLevelBacking.color += newColor;

            // The drop sprite is tinted only while it sits under its original parent; once moved
            // elsewhere it keeps its colour.
            if (dropSprite.MParent == dropSprite.transform.parent) {
                dropSprite.GetComponent<UI2DSprite>().color += newColor;
            }

            monsterName.color += newColor;
            monsterSpecies.color += newColor;
            
            this.active = active;
            
            for (int i = 0; i < geneGrid.transform.childCount; ++i) {
                Transform child = geneGrid.GetChild(i);
                child.GetComponent<GeneEntryScript>().Tint(newColor);
            }
        }
        
        // When the sprite was dropped on a surface the collider is left as it is; otherwise its
        // enabled state follows active.
        if (!droppedOnSurface) {
            dropSprite.GetComponent<BoxCollider>().enabled = active;
        }
    }
}
