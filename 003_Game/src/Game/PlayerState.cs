/*
 * Extends the shared player state with a hidden-object state, the last known level and the offer
 * list the server sends. It also shows a front-end HUD notice when piggybank coins are added.
 */
using System;
using Rewards;
using Rewards.Shared;
using Game.Shared;
using Game.Shared.Command;
using UnityEngine;

namespace Game
{
    public class PlayerState : PlayerStateBase
    {
        public HiddenObjectState hiddenObjectState { get; private set; }
        
        public int mostRecentLevel;
        public PlayerState()
            : base()
        {
            hiddenObjectState = new HiddenObjectState();
        }
        
        public PlayerState(int version, javax.json.JsonObject json)
            : base(version, json)
        {
            // Both constructors create a fresh HiddenObjectState; it is not read from the JSON.
            hiddenObjectState = new HiddenObjectState();

            // Read after the base constructor has parsed the JSON. The parameterless constructor
            // leaves it at 0.
            mostRecentLevel = getLevel();
        }

        protected override javax.json.JsonObjectBuilder toJson(javax.json.JsonObjectBuilder playerJson)
        {

            base.toJson(playerJson);
            return playerJson;
        }

        public override void addPiggybank(PlayerStateStaticBase.CommandXPEnum commandType, long count)
        {
            // Without a configured piggybank coin the call ends here, and the base addPiggybank
            // does not run.
            if (GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin() == null)
            {
                return;
            }

            base.addPiggybank(commandType, count);

            try
            {
                // Runs only after the base update. Any exception while building the HUD notice is
                // logged, so the change already applied stands. The entity carries the player's
                // current coin count, not the amount just added.
                if (GameServerStateBase.isForFrontEnd && UIManager.Exists)
                {
                    var entity = new InventoryEntity(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID(), GameServerState.Instance.getActivePlayer().getInventory().count(GameServerState.Instance.getStaticData().getPlayerStaticState().getPiggybankCoin().getDatabaseID()));
                    UIManager.Instance.hud.ItemGained(null, entity, false, null, null);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            
        }

        /// <summary>
        /// Offers the server sent this player (ResponseOfferView, ResponseOfferAdd and
        /// ResponseOfferExpire), keyed by offer ID, and the version of that list.
        /// </summary>
        public System.Collections.Generic.SortedDictionary<int, Offer> offers = new System.Collections.Generic.SortedDictionary<int, Offer>();
        public int offersVersionId;

        /// <summary>
        /// Replaces the whole dictionary with the given one.
        /// </summary>
        public void setOffers(int versionId, System.Collections.Generic.SortedDictionary<int, Offer> newOffers)
        {
            offersVersionId = versionId;
            offers = newOffers;
        }

        public void addOffer(int versionId, Offer offer)
        {
            offersVersionId = versionId;
            // Adding an ID that is already present overwrites that offer.
            offers[offer.getDatabaseID()] = offer;
        }

        public void removeOffer(int versionId, int offerId)
        {
            offersVersionId = versionId;
            // Removing an absent ID does nothing, but the version is still updated.
            offers.Remove(offerId);
        }
    }
}
