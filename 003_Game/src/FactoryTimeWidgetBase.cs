/*
 * Shows a recipe's crafting time, formatted in hours, or, once SetLocked is called, the recipe's
 * level; Init must run first, since SetLocked reads the recipe it stores.
 */
using UnityEngine;
using Game;
using Sirenix.OdinInspector;
using UnityCommon.Util;
using Game.Shared;

public class FactoryTimeWidgetBase : MonoBehaviour
{
	public UILabel timeLabel;
	public UI2DSprite timeSprite;

    private RecipeStatic recipeStatic;

	public virtual void Init (RecipeStatic recipeStatic, long craftingTime)
	{
        this.recipeStatic = recipeStatic;

		timeLabel.text = Utils.FormatTimeHours (craftingTime);
	}

	public virtual void SetLocked(bool locked)
	{
		timeLabel.effectStyle = UILabel.Effect.Outline;
		timeLabel.effectDistance = new Vector2 (1.0f, 1.0f);
		timeLabel.effectColor = Color.black;

		// The level replaces the time text in both states; locking also drops the outline and
		// gradient and hides the time sprite.
		timeLabel.text = SOLVEDEXLocalization.Instance.getString ("STAT_TITLE_LEVEL") + " " + recipeStatic.getLevel();
		timeLabel.color = Color.white;

		if (locked) {
			timeLabel.applyGradient = false;
			timeLabel.effectStyle = UILabel.Effect.None;
		}

		timeSprite.gameObject.SetActive (!locked);
        timeSprite.MarkAsChanged();
	}
}
