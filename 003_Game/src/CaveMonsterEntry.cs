/*
 * Builds one row of a cave monster list and relays drag events from its icon. Init fills the
 * labels, loads the drag icon, adds one gene child per sorted gene and subscribes to the icon's
 * grab and drop events. Grabs are passed on through EntryGrabbed. Drops first dim or restore the
 * row through SetActive, then fire EntryDropped. Dimming shifts colours by a fixed offset, so the
 * stored active flag stops the same shift from being applied twice.
 */
using UnityEngine;
using Game;
using Game.Shared;
using UnityCommon.Singleton;

public class CaveMonsterEntry : MonoBehaviour {

	/* CLASSES AND ENUMS */

	public delegate void EntryGrabbedDelegate (CaveMonsterEntry entry);
	public delegate void EntryDroppedDelegate (CaveMonsterEntry entry);

	/* PUBLIC MEMBERS */
	public UI2DSprite mainFrame;
	public UI2DSprite backing;
	public UILabel monsterName;
	public UILabel monsterSpecies;
	public DraggableUIElement dropSprite;
	public GameObject genePrefab;
	public UIGrid geneGrid;
	public UILabel monsterLevelLabel;

	/* EVENTS */
	public event EntryGrabbedDelegate EntryGrabbed;
	public event EntryDroppedDelegate EntryDropped;

	/* PROPERTIES */
	public int StaticMonsterId {
		get {
			return this.staticMonsterId;
		}
	}

	public UIMonster ReferenceMonster {
		get {
			return this.referenceMonster;
		}
	}

	/* PUBLIC METHODS */

	/* INIT */
	void Awake() {

		this.dragScrollView = this.GetComponent<UIDragScrollView>();
	}

	/// <summary>
	/// Meant to run once per entry: each call adds another pair of event subscriptions and another
	/// full set of gene children.
	/// </summary>
	public void Init(CaveMenuScript parent, UIScrollView scrollView, UIMonster monster) {

		this.referenceMonster = monster;

		this.monsterSpecies.text = SOLVEDEXLocalization.Instance.getString( monster.Name );
		this.monsterLevelLabel.text = monster.InstanceItem.getLevel().ToString();

		// The name label is only written for Game.Monster instances; any other instance keeps the
		// prefab text.
		if (monster.InstanceItem is Game.Monster) {
			this.monsterName.text = (monster.InstanceItem as Game.Monster).getName();
		}

		this.dropSprite.reparentTarget = parent.reparentTarget;
		UI2DSprite dropBacking = this.dropSprite.GetComponent<UI2DSprite>();
		// The as-cast gives null for other static types, and then the icon load is skipped.
		Game.MonsterStatic iconStatic = monster.EntityStatic as Game.MonsterStatic;
		if (iconStatic != null) {
			dropBacking.load( iconStatic.IconRef );
		}

		// Genes are only built when the static data reports the MONSTER type, which is what the
		// direct cast below relies on.
		if (monster.InstanceItem.getStaticData().getType() == EntityType.MONSTER) {

			Game.MonsterStatic sMonster = (Game.MonsterStatic)monster.InstanceItem.getStaticData();
			foreach (MonsterGene gene in sMonster.getSortedGenes()) {

				GameObject geneObject = NGUITools.AddChild( this.geneGrid.gameObject, this.genePrefab );
				GeneEntryScript geneScript = geneObject.GetComponent< GeneEntryScript >();
				geneScript.Init( gene );
			}
		}

		dropSprite.ElementDropped += new System.EventHandler (dropSprite_ItemDropped);
		dropSprite.ElementGrabbed += new System.EventHandler (dropSprite_ItemGrabbed);
	}

	void dropSprite_ItemDropped (object sender, System.EventArgs args) {

		// The icon counts as dropped on the ground when its parent is neither its original parent
		// nor the reparent target. Then SetActive(false, true) dims the row but leaves the icon's
		// own colour and collider alone. A drop back on either of those parents calls
		// SetActive(true, false) instead.
		bool DroppedOnGround = this.dropSprite.transform.parent != this.dropSprite.MParent
			&& this.dropSprite.transform.parent != this.dropSprite.reparentTarget;

		this.SetActive (!DroppedOnGround, DroppedOnGround);

		if (EntryDropped != null) {
			EntryDropped (this);
		}
	}

	void dropSprite_ItemGrabbed (object sender, System.EventArgs args) {

		if (EntryGrabbed != null) {
			EntryGrabbed (this);
		}
	}

	/// <summary>
	/// The offset has alpha 0, so only RGB changes. Deactivating subtracts 0.5 from each channel of
	/// the frame, backing, labels and gene tints, and reactivating adds it back. For example, a
	/// white frame (1,1,1) becomes (0.5,0.5,0.5) and then returns to white.
	/// </summary>
	public void SetActive(bool active, bool droppedOnSurface) {
		Color addColor = new Color (0.5f, 0.5f, 0.5f, 0.0f);

		if (!active) {
			addColor *= -1f;
		}

		if (active != this.active) {
			this.mainFrame.color += addColor;
			this.backing.color += addColor;

			if (!droppedOnSurface) {
				this.dropSprite.GetComponent<UI2DSprite>().color += addColor;
			}
			this.monsterName.color += addColor;
			this.monsterSpecies.color += addColor;

			this.active = active;

			for (int i = 0; i < this.geneGrid.transform.childCount; i++) {

				Transform child = this.geneGrid.GetChild( i );
				child.GetComponent< GeneEntryScript >().Tint( addColor );
			}
		}

		// The collider is set on every call that is not a surface drop, even when the active state
		// did not change.
		if (!droppedOnSurface) {
			this.dropSprite.GetComponent<BoxCollider>().enabled = active;
		}
	}

	/*
	 * PRIVATE Members
	 */
	private UIDragScrollView dragScrollView;
	private UIMonster referenceMonster;
	private int staticMonsterId;
	/// <summary>
	/// Starts true to match the undimmed prefab colours that the offset arithmetic assumes.
	/// </summary>
	private bool active = true;
}
