/*
 * Grid structure that crafts from a queue. When selected, it pushes the menu named by
 * constructorMenu and passes itself to that menu's MenuConstructorScript. The remaining overrides
 * plug into UIStructure hooks: they choose the selection context, format the upgrade text, build a
 * notification icon, and refresh the result slot, context, animation and speed-up button as
 * crafting progresses.
 */
using UnityEngine;
public class UIStructureConstructor : UIStructure {
	public enum ConstructorType {
		Generic,
		Bakery,
		Masher,
		Juicer,
		Apothecary,
		CandyFactory,
		ToyFactory,
		Tailor,
		Workshop,
		Jewler,
		FruitTree,
		GardenPatch,
		Weavers,
		Bog,
		IceMachine,
		HerbGarden,
	};
	public ConstructorType type;	
	
	[Sirenix.OdinInspector.ShowInInspector]
	public GameObject craftingCompleteNotificationPrefab;

	[Sirenix.OdinInspector.ShowInInspector]
	public string constructorMenu;
	
	private System.Collections.Generic.List<GameObject> recipeQueue;
	
	public ConstructorType Type 
	{
		get { return type; }
	}
	
	public string SelectionMenu {
		get{return constructorMenu;}
	}
	
	public override void InitOnGrid ()
	{
		base.InitOnGrid ();
	}
	
	protected override void DisplayMenu()
	{
		activeMenu = UIManager.Instance.PushMenu(constructorMenu, null);
		activeMenu.GetComponent<MenuConstructorScript>().Init(this);
	}
	
	public override void Deselect()
	{
		base.Deselect();
		// listeningForDrop is cleared after the base deselection has run.
		listeningForDrop = false;
	}
	
	protected override Game.ContextStatic SelectedContext ()
	{
		Game.CraftingProgress progress;
		bool hasQueue = Game.GameServerState.Instance.craftingProgress(InstanceItem, out progress);
		// The selected context is used when every queued item is complete, which includes an empty
		// queue (0 == 0). Otherwise the active context is used. The bool returned by
		// craftingProgress is not consulted.
		return progress.queued == progress.complete ? selectedContext : activeContext;
	}
	
	protected override string GetUpgradeStat()
	{
		Game.Shared.XPTable xpTable = (InstanceItem.getStaticData() as Game.StructureStatic).levelSpeed.Object;
		// Example: if the table gives 120 at the current level and 110 at the next, the text reads
		// "20% -> 10%".
		int nextCrafTime = xpTable.tableValueAsPercent(InstanceItem.getLevel() + 1) - 100;
		return xpTable.tableValueAsPercent(InstanceItem.getLevel()) - 100 + "% -> "+ nextCrafTime + "%";
	}
	
	public override GameObject CreateNotificationObject ()
	{
		// An icon the HUD already holds for this entity is reused, so repeated calls do not stack
		// icons.
		NotificationIcon foundIcon = UIManager.Instance.hud.GetNotificationIconForEntity(this);
		if (foundIcon != null) {
			return foundIcon.gameObject;
		}
		
		GameObject notificationObject = (GameObject)Instantiate(craftingCompleteNotificationPrefab);
		this.notificationIcon = notificationObject;

		foundIcon = notificationObject.GetComponent<NotificationIcon>();
		
		// Only crafting-type icons get hideOnInventoryFull. Any other NotificationIcon is
		// initialised as is.
		if (foundIcon is CraftingNotificationIcon) 	(foundIcon as CraftingNotificationIcon).hideOnInventoryFull = true; 
		foundIcon.Init (this);
		ReparentNotifiation(notificationObject);

		RegisterNotification(foundIcon);	
		return notificationObject;
	}
	
	protected override void UpdateCraftingProgress(bool hasQueue, Game.CraftingProgress progress) {
		UpdateResultSlotContent();

		UpdateActiveContext();
		UpdateActiveAnimation(null);
		UpdateSpeedupButton(hasQueue, progress);
	}
}
