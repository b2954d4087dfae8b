/*
 * First sell step, which lists the player's visible generic items with a non-zero count as
 * selectable entries. It remembers the chosen entry and shows it on the manager's listing preview.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Shared;
using UnityEngine;

public class SelectItemStep : SellItemStep
{
	public GameObject inventoryItemPrefab;
	public UIGrid itemGrid;
	
	VaultEntryScript selectedEntity;
	SellItemProcessManager manager;
	
	/// <summary>
	/// Clears the highlight of a previously chosen entry, stores the new one, and fills the
	/// preview's icon and localized name, leaving the quantity blank for the next step.
	/// </summary>
	void ElementSelected (object sender, EventArgs e)
	{
		if( sender is VaultEntryScript )
		{
			// Remove the previous selections graphical state.
			if( selectedEntity != null && sender as VaultEntryScript != selectedEntity )
			{
				selectedEntity.SetSelected( false );
			}
			
			VaultEntryScript vault_entry = sender as VaultEntryScript;
			if( vault_entry != null )
			{
				SOLVEDEXDebug.Log( "Selected:" + ( sender as VaultEntryScript ).name );
				selectedEntity = sender as VaultEntryScript;
				EntityStatic es = selectedEntity.EntityData.getStaticData();
				
				manager.sellingEntryScript.itemSprite.sprite2D = es.Icon;
				manager.sellingEntryScript.itemName.text = SOLVEDEXLocalization.Instance.getString( es.getName() );
				manager.sellingEntryScript.itemQuantity.text = String.Empty;
				
				UpdatedContinueStatus(true);
			}
			else
			{
				UpdatedContinueStatus(false);
			}
		}
	}

	public override void Init (SellItemProcessManager manager)
	{
		this.manager = manager;
		
		// Only visible items of type GENERIC are offered, and entries with a count of zero are
		// skipped below.
		Inventory i = GameServerState.Instance.getPlayerInventory().filterVisible( true );
		i = i.filterType( EntityType.GENERIC );
	
		UIScrollView sv = GetComponent<UIScrollView>();
		foreach( InventoryEntity ie in i.getItemList() )
		{
			if( ie.getCount() > 0 )
			{
				GameObject go = NGUITools.AddChild( itemGrid.gameObject, inventoryItemPrefab );
				VaultEntryScript ves = go.GetComponent<VaultEntryScript>();
				
				ves.Init( ie );
				ves.selectable = true;
				ves.SetScrollView( sv );
				((BoxCollider)ves.itemSprite.GetComponent<BoxCollider>()).enabled = false;
				ves.ElementSelected += new EventHandler( ElementSelected );
			}
			
			
		}
	}
	
	/// <summary>
	/// Returns null until an entry has been chosen; otherwise gives "selling_static_data".
	/// </summary>
	public override Dictionary<string, object> GatherInfo()
	{
		if( selectedEntity == null )
		{
			return null;
		}
		
		Dictionary<string, object> info = new Dictionary<string, object>();
		
		info.Add( "selling_static_data", selectedEntity.EntityData.getStaticData() );
		
		return info;
	}
}
