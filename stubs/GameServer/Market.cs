// Stand-in for the game server's markets. A player's market is the one in the account's stored
// state, where the player's own market commands (sell, modify, trash, unlock, collect) put it as the
// client's rules compute them; the server shows it to others (310), gathers the advertised listings
// of all markets into the newspaper (312), marks a bought listing sold in the seller's stored state
// (324), and answers a delist with the items back, taking the listing out of the stored market (305).
using System;
using System.Collections.Generic;
using System.IO;
using Game;
using Game.Shared;
using Game.Shared.Command;
using javax.json;
using Market;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        partial void AddMarketAnswers()
        {
            commandAnswers.Add(GameMarketView.commandCode, MarketView);
            commandAnswers.Add(GameMarketPaper.commandCode, MarketPaper);
            commandAnswers.Add(GameMarketBuy_v2.commandCode, MarketBuy);
            commandAnswers.Add(GameMarketDelist.commandCode, MarketDelist);
        }

        /// <summary>
        /// The market of the user asked for (the asker's own too: that is how a seller learns of
        /// its sales); an unknown user's market is empty.
        /// </summary>
        ServerCommand MarketView(Account account, ServerCommand command)
        {
            string user = command.toJson().getString("user");
            PlayerMarket market = new PlayerMarket(0);
            market.owner.user = user;
            foreach (StoredPlayer stored in StoredPlayers(account))
            {
                if (stored.player.getUserId() == user)
                {
                    market = MarketOf(stored.player);
                }
            }
            return new ResponseMarketView(market, command.When);
        }

        /// <summary>
        /// The advertised listings of every market that are not sold yet.
        /// </summary>
        ServerCommand MarketPaper(Account account, ServerCommand command)
        {
            NewsPaper paper = new NewsPaper();
            foreach (StoredPlayer stored in StoredPlayers(account))
            {
                PlayerMarket market = MarketOf(stored.player);
                foreach (MarketListing listing in market.listings.Values)
                {
                    if (listing.advertise >= 0 && !market.isSold(listing.marketSlot))
                    {
                        paper.ads.Add(new PaperListing(listing, market.owner));
                    }
                }
            }
            // The paper is written in the form the asker's client version reads.
            rules.setPlayer(new PlayerState(rules.getClientVersion(), account.state));
            return new ResponseMarketPaper(paper, command.When);
        }

        /// <summary>
        /// The buyer's command already paid the price. When the seller's slot still holds that
        /// listing unsold, it is marked sold to the buyer and the items go to the buyer; else the
        /// price comes back (the client shows it as already sold).
        /// </summary>
        ServerCommand MarketBuy(Account account, ServerCommand command)
        {
            JsonObject buy = command.toJson();
            int slot = buy.getInt("slot");
            PlayerState buyer = new PlayerState(rules.getClientVersion(), account.state);
            foreach (StoredPlayer seller in StoredPlayers(account))
            {
                PlayerMarket market = seller.player.getMarket();
                MarketListing listing;
                if (seller.player.getUserId() == buy.getString("user") && market.listings.TryGetValue(slot, out listing) && !market.isSold(slot)
                    && listing.itemId == buy.getInt("item") && listing.count == buy.getInt("count") && listing.price == buy.getInt("cost"))
                {
                    market.soldItems[slot] = new MarketSoldData(buyer.getDisplayName(), slot, buyer.getFacebookId());
                    seller.save();
                    return new ResponseMarketBuy_v2(listing.itemId, listing.count, command.When);
                }
            }
            return new ResponseMarketBuy_v2(GameServerStateBase.CoinsID(), buy.getInt("cost"), command.When);
        }

        /// <summary>
        /// The listing leaves the stored market and its items come back for the delist cost; a
        /// slot sold or empty by now gives nothing.
        /// </summary>
        ServerCommand MarketDelist(Account account, ServerCommand command)
        {
            PlayerState player = new PlayerState(rules.getClientVersion(), account.state);
            int slot = command.toJson().getInt("slot");
            MarketListing listing;
            if (!player.getMarket().listings.TryGetValue(slot, out listing) || player.getMarket().isSold(slot))
            {
                return new ResponseMarketDelist(command.When, 0, 0, 0);
            }
            player.getMarket().listings.Remove(slot);
            account.state = player.toJson();
            return new ResponseMarketDelist(command.When, listing.itemId, listing.count, (int)GameMarketDelist.buybackCoinCost(listing));
        }

        static PlayerMarket MarketOf(PlayerState player)
        {
            PlayerMarket market = player.getMarket();
            market.owner = new MarketOwner(player.getUserId(), player.getDisplayName());
            return market;
        }

        class StoredPlayer
        {
            public PlayerState player;
            // Keeps the player's changed state.
            public Action save;
        }

        /// <summary>
        /// The stored players of all accounts: the asker's is the one in memory (saved with its
        /// queue), the others' are read from and saved to their files.
        /// </summary>
        IEnumerable<StoredPlayer> StoredPlayers(Account asker)
        {
            foreach (string file in Directory.GetFiles(accounts.Folder, "*.json"))
            {
                JsonObject json = JsonReader.createReader(File.ReadAllText(file)).readObject();
                StoredPlayer stored = new StoredPlayer();
                if (json.getString("user") == asker.userId)
                {
                    stored.player = new PlayerState(rules.getClientVersion(), asker.state);
                    stored.save = () => asker.state = stored.player.toJson();
                }
                else
                {
                    stored.player = new PlayerState(rules.getClientVersion(), json.getJsonObject("state"));
                    stored.save = () =>
                    {
                        json.obj["state"] = stored.player.toJson().obj;
                        File.WriteAllText(file, json.toString());
                    };
                }
                yield return stored;
            }
        }
    }
}
