/*
 * Draws a storage bed bar for the current island. UpdateCapacity reads the island's bed total and
 * used beds, sizes the preset sprite and clears any preview. SetNewStoringQuantity previews extra
 * monsters by stretching the additional sprite over used plus previewed beds. Start records the
 * additional sprite's color before the first update, so the bar can turn red when a preview goes
 * over capacity and revert afterwards.
 */
using System.Collections.Generic;
using UnityCommon.Singleton;
using Game;
using UnityEngine;

public class HotelCapacityWidget : MonoBehaviour
{
    public UIWidget fillWidget;
    public UILabel capacityLabel;
    public UI2DSprite presetCapacitySprite;
    public UI2DSprite additionalCapacitySprite;
    private Color defaultAdditionalCapacityTint;

    private int presetCapacity = 0;
    private int maxCapacity = 0;

    private int totalStoring = 0;
    public int MaxCapacity { get { return maxCapacity; } }
    public int TotalStoring { get { return totalStoring; } }

    void Start()
    {
        defaultAdditionalCapacityTint = additionalCapacitySprite.color;
        UpdateCapacity();
    }

    /// <summary>
    /// Sets the new storing quantity based on the passed in list.
    /// </summary>
    /// <param name="storingEntities"></param>
    public void SetNewStoringQuantity(List<UIGameEntity> storingEntities)
    {
        int previewStoringValue = 0;
        totalStoring = 0;
        for (int i = 0; i < storingEntities.Count; i++)
        {
            // Each entity's static data is read as MonsterStatic, and its bed count is added to
            // the preview.
            previewStoringValue += (((storingEntities[i].InstanceItem.getStaticData()) as Game.MonsterStatic).getBeds());
        }
        // The width is the fraction of used plus previewed beds out of the maximum, clamped to the
        // fill widget. Example: width 200 with 3 used, 2 previewed and 10 max gives 100 pixels and
        // the label 5 / 10; 12 of 10 clamps to 200 and turns the sprite red.
        additionalCapacitySprite.width = Mathf.Clamp((int)(fillWidget.width * ((float)(presetCapacity + previewStoringValue) / (float)maxCapacity)), 0, fillWidget.width);
        capacityLabel.text = (presetCapacity + previewStoringValue).ToString() + " / " + maxCapacity.ToString();
        totalStoring = previewStoringValue + presetCapacity;

        additionalCapacitySprite.color = previewStoringValue + presetCapacity > maxCapacity ? Color.red : defaultAdditionalCapacityTint;
    }
	
	/// <summary>
	/// Updates the capacity of a specific island.
	/// </summary>
    public void UpdateCapacity()
    {
        int currentIsland = GameStateManager.Instance.GetCurrentIsland().getDatabaseID();
        maxCapacity = GameServerState.Instance.storageBedCount(currentIsland);
        presetCapacity = GameServerState.Instance.usedStorageBeds(currentIsland);
        presetCapacitySprite.width = Mathf.Clamp((int)(fillWidget.width * ((float)presetCapacity / (float)maxCapacity)),0, fillWidget.width);
        additionalCapacitySprite.width = 0;
        capacityLabel.text = presetCapacity.ToString() + " / " + maxCapacity.ToString();
    }
}
