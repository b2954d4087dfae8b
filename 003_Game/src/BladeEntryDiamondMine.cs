/*
 * Recipe blade entry that, after the base recipe setup, builds its own craft-queue command for the
 * parent's target with the best offer applied. It then shows the coin part of that command's cost
 * in the currency label and icon, and returns the command.
 */
using UnityEngine;
#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.

using System.Collections.Generic;

using Game;
using Game.Shared;
using Game.Shared.Command;

public sealed class BladeEntryDiamondMine : BladeEntryRecipe
{
    public UILabel currencyLabel;
    public UI2DSprite currencySprite;

    public override Game.Shared.Command.ServerCommand Init(RecipeListScript parent, Game.RecipeStatic recipeStatic)
    {
        base.Init(parent, recipeStatic);

        ServerCommand result = GameServerState.Instance.craftQueueAdd(parent.target.InstanceItem, recipeStatic);

        Offer bestOffer = GameServerState.Instance.findBestOffer(result, false);
        GameServerState.Instance.applyOffer(result, bestOffer);
        List<InventoryEntity> costList = GameServerState.Instance.commandCost(result);

        // Scans the cost for the entry whose static data is the player's coin type; the first
        // match sets the label text, icon and font, and any other kind of cost is ignored.
        for (int i = 0; i < costList.Count; i++)
        {
            // should only ever be one cost.
            if (costList[i].getStaticData() == GameServerState.Instance.getStaticData().getPlayerStaticState().getCoins())
            {
                currencyLabel.text = costList[i].getCount().ToString();
                currencySprite.load(costList[i].getStaticData().IconRef);
                FontProperties.ApplyProperties(costList[i].getStaticData().fontProperties, currencyLabel);
                break;
            }
        }

        return result;
    }
}
