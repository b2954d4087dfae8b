using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Game;
using Game.Shared;
using Game.Shared.Command;
using javax.json;
using Market;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// Markets online, through the game server stand-in. Two players share the test's run
    /// folder: each has its own Persistent folder (its sign-in and saves), kept beside the run
    /// folder while the other plays.
    /// </summary>
    [Collection("Engine")]
    public class MarketTests
    {
        const int Plank = 20;
        const int UpgradeCastle = 520;

        internal static string playing;

        static GameServerState Game
        {
            get { return GameServerState.Instance; }
        }

        static long Count(int item)
        {
            return Game.getActivePlayer().getInventory().count(item);
        }

        /// <summary>
        /// The seller starts online with two Planks (bought with diamonds as the workshop's
        /// buy-materials popup buys a recipe's missing ones) and lists them through its own
        /// market's sell screen; the server holds the listing, and the market is shown again.
        /// </summary>
        static string SellerListsTwoPlanks(OnlineTests.StandIn server)
        {
            playing = "seller";
#pragma warning disable 618
            Production.Execute(new GameCraftBuyMissing(Game.getTime(), UpgradeCastle));
#pragma warning restore 618
            Assert.Equal(2, Count(Plank));
            MarketMenuUser market = OwnMarket();
            Social.Sell(market, 0, 2, 0f, true);
            string seller = Game.getActivePlayer().getUserId();
            Assert.True(OnlineTests.RunUntil(() => Stored(server, seller).getMarket().listings.ContainsKey(0) && !market.loadingSpinner.activeSelf, 5), "the server does not hold the listing");
            return seller;
        }

        /// <summary>
        /// Starts the game as the player: the game quits (saving into the last player's folder),
        /// the player's Persistent folder becomes the run folder's, the last player's is put
        /// beside it (a new player starts with none).
        /// </summary>
        internal static void PlayAs(string run, string player)
        {
            GameStart.Quit();
            string persistent = Path.Combine(run, "Persistent");
            Directory.Move(persistent, run + "-" + playing);
            if (Directory.Exists(run + "-" + player))
            {
                Directory.Move(run + "-" + player, persistent);
            }
            playing = player;
            GameStart.Boot(run);
        }

        internal static void DeletePutAside(string run)
        {
            foreach (string folder in Directory.GetDirectories(Path.GetDirectoryName(run), Path.GetFileName(run) + "-*"))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The home island, once its objects stand (a start on the star chart has gone home in
        /// GameStart.Boot).
        /// </summary>
        internal static Grid Home()
        {
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<Grid>() != null && UnityEngine.Object.FindObjectOfType<Grid>().GridEntitiesLoaded, 600), "the island's entities did not load");
            return UnityEngine.Object.FindObjectOfType<Grid>();
        }

        /// <summary>
        /// The market stall's sell button: the player's own market, as the server holds it.
        /// </summary>
        static MarketMenuUser OwnMarket()
        {
            Social.Tap(Home(), Social.MarketStall);
            Social.Click(Social.Top<MarketSelectionMenu>(), "Sell");
            MarketMenuUser market = Social.Top<MarketMenuUser>();
            Assert.True(OnlineTests.RunUntil(() => !market.loadingSpinner.activeSelf, 5), "the own market did not come");
            return market;
        }

        /// <summary>
        /// The market stall's buy button: the newspaper, once the server's paper is laid out.
        /// </summary>
        static NewspaperEntry[] Newspaper()
        {
            Social.Tap(Home(), Social.MarketStall);
            Social.Click(Social.Top<MarketSelectionMenu>(), "Buy");
            NewspaperMenuScript paper = Social.Top<NewspaperMenuScript>();
            Assert.True(OnlineTests.RunUntil(() => !paper.loadingWidget.activeSelf, 5), "the newspaper did not come");
            return paper.pageGrid.GetComponentsInChildren<NewspaperEntry>(true);
        }

        /// <summary>
        /// The buyer opens the seller's ad in the newspaper.
        /// </summary>
        static NewspaperEntry BuyerOpensTheAd(string run, string seller)
        {
            PlayAs(run, "buyer");
            NewspaperEntry ad = Newspaper().Single(e => e.Listing.owner.user == seller);
            ad.SendMessage("OnClick");
            GameStart.Frames(2);
            return ad;
        }

        static MarketEntryUser Entry(MarketMenuUser market, int slot)
        {
            return market.GetComponentsInChildren<MarketEntryUser>(true).Single(e => e.name == "market_entry_00" + slot);
        }

        /// <summary>
        /// A third player, on its own device, signs in and buys the listing first.
        /// </summary>
        static void AnotherPlayerBuys(OnlineTests.StandIn server, GameMarketBuy_v2 buy)
        {
            string token = Guid.NewGuid().ToString("N");
            server.Login(token);
            ServerCommandQueue queue = new ServerCommandQueue { sessionIndex = 1, sequenceIndex = 1 };
            queue.Add(buy);
            JsonArrayBuilder requests = GameServerState.getJsonFactory().createArrayBuilder().add(GameServerState.getJsonFactory().createObjectBuilder()
                .add(GameServerStateBase.REQUEST_KEY, GameServerStateBase.REQUEST_SUBMIT_COMMANDS).add(GameServerStateBase.REQUEST_DATA_KEY, queue.toJson()));
            using (HttpClient client = new HttpClient())
            using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + server.Port + "/msm2rh"))
            {
                message.Headers.Add("Bearer", token);
                message.Content = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>(GameServerStateBase.REQUEST_DATA_KEY, requests.build().toString()) });
                Assert.Contains("\"type\":101", client.Send(message).Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// The user's player as the server holds it.
        /// </summary>
        static PlayerState Stored(OnlineTests.StandIn server, string user)
        {
            foreach (string file in Directory.GetFiles(server.accounts, "*.json"))
            {
                JsonObject account = JsonReader.createReader(File.ReadAllText(file)).readObject();
                if (account.getString("user") == user)
                {
                    return new PlayerState(Game.getClientVersion(), account.getJsonObject("state"));
                }
            }
            return null;
        }

        /// <summary>
        /// A lists two Planks; B (a new player) finds them in the newspaper, goes from the ad to
        /// A's market and buys them there: the Planks are B's, the listing sold on the server; the
        /// market's visit button takes B to A's island. A's next start shows the slot sold; a tap
        /// collects its price.
        /// </summary>
        [Fact]
        public void ListedPlanks_AreBoughtByAnotherPlayerFromTheNewspaper_AndTheSellerCollects()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                string run = OnlineTests.BootOnline(server);
                try
                {
                    string seller = SellerListsTwoPlanks(server);
                    int price = Stored(server, seller).getMarket().listings[0].price;
                    long sellerCoins = Count(GameServerStateBase.CoinsID());

                    PlayAs(run, "buyer");
                    Assert.NotEqual(seller, Game.getActivePlayer().getUserId());
                    NewspaperEntry ad = Newspaper().Single(e => e.Listing.owner.user == seller);
                    Assert.Equal(Plank, ad.Listing.listing.itemId);
                    ad.SendMessage("OnClick");
                    GameStart.Frames(2);
                    Social.Click(ad.GetComponentInParent<NewspaperMenuScript>().GetComponentInChildren<NewspaperConfirmationPopup>(), "Visit");
                    MarketMenuUser market = Social.Top<MarketMenuUser>();
                    Assert.True(OnlineTests.RunUntil(() => !market.loadingSpinner.activeSelf, 5), "the seller's market did not come");
                    long coins = Count(GameServerStateBase.CoinsID());
                    Entry(market, 0).buyButton.SendMessage("OnClick");
                    Social.Click(Social.Top<MarketBuyConfirmationScript>(), "Confirm");
                    Assert.True(OnlineTests.RunUntil(() => Count(Plank) == 2, 5), "the Planks did not come");
                    Assert.Equal(coins - price, Count(GameServerStateBase.CoinsID()));
                    Assert.True(Stored(server, seller).getMarket().isSold(0));
                    Social.Click(market, "VisitIsland");
                    SocialOnlineTests.Visiting(seller);

                    PlayAs(run, "seller");
                    market = OwnMarket();
                    Assert.True(market.GetComponentInChildren<MarketEntriesListUser>().CurrentPlayerMarket.isSold(0));
                    // A sold listing is collected, not delisted.
                    Assert.Equal(ServerCommand.ValidationCode.UNKNOWN_FAILURE, Game.commandValidate(Game.delistMarketItem(Game.getActivePlayer().getMarket().owner, Game.getActivePlayer().getMarket().listings[0])));
                    Entry(market, 0).buyButton.SendMessage("OnClick");
                    Assert.Equal(sellerCoins + price, Count(GameServerStateBase.CoinsID()));
                    Assert.False(Game.getActivePlayer().getMarket().listings.ContainsKey(0));

                    // Opened again, the market asks the server, which gets the collect with it and pays it
                    // from the sale it holds.
                    Social.Click(market, "Close");
                    OwnMarket();
                    Assert.True(OnlineTests.RunUntil(() => !Stored(server, seller).getMarket().listings.ContainsKey(0), 5), "the server's market keeps the sold listing");
                    Assert.Equal(sellerCoins + price, Stored(server, seller).getInventory().count(GameServerStateBase.CoinsID()));
                }
                finally
                {
                    DeletePutAside(run);
                }
            }
        }

        /// <summary>
        /// The modify screen's delist: the server takes the listing out of its market and gives
        /// the Planks back for the delist cost; the market shown again has the slot empty.
        /// </summary>
        [Fact]
        public void Delist_GivesThePlanksBackForTheDelistCost()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                OnlineTests.BootOnline(server);
                string seller = SellerListsTwoPlanks(server);
                MarketMenuUser market = Social.Top<MarketMenuUser>();
                MarketListing listing = Game.getActivePlayer().getMarket().listings[0];
                long coins = Count(GameServerStateBase.CoinsID());
                Entry(market, 0).SendMessage("OnClick");
                GameStart.Frames(30);

                ModifyListingManager modify = market.GetComponentsInChildren<ModifyListingManager>(true).Single();
                modify.delistTab.SendMessage("OnClick");
                Social.Click(modify, "Delist");

                Assert.True(OnlineTests.RunUntil(() => Count(Plank) == 2, 5), "the Planks did not come back");
                Assert.Equal(coins - GameMarketDelist.buybackCoinCost(listing), Count(GameServerStateBase.CoinsID()));
                Assert.True(OnlineTests.RunUntil(() => !Game.getActivePlayer().getMarket().listings.ContainsKey(0), 5), "the market still shows the listing");
                Assert.False(Stored(server, seller).getMarket().listings.ContainsKey(0));
                Assert.Equal(2, Stored(server, seller).getInventory().count(Plank));
            }
        }

        /// <summary>
        /// B has A's ad open in the newspaper when another player buys it: B's buy gets the price
        /// back and the newspaper says it is sold.
        /// </summary>
        [Fact]
        public void ListingAlreadySold_GivesThePriceBackAndSaysSo()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                string run = OnlineTests.BootOnline(server);
                try
                {
                    string seller = SellerListsTwoPlanks(server);
                    NewspaperEntry ad = BuyerOpensTheAd(run, seller);
                    AnotherPlayerBuys(server, Game.marketBuy(ad.Listing));
                    Assert.True(Stored(server, seller).getMarket().isSold(0));
                    long coins = Count(GameServerStateBase.CoinsID());

                    Social.Click(ad.GetComponentInParent<NewspaperMenuScript>().GetComponentInChildren<NewspaperConfirmationPopup>(), "Buy");

                    Assert.True(OnlineTests.RunUntil(() => Social.Notification() != null, 5), "no answer came");
                    Assert.Equal(SOLVEDEXLocalization.Instance.getString("NOTIFICATION_MARKET_ITEM_ALREADY_SOLD"), Social.Notification());
                    Assert.True(ad.Sold);
                    Assert.True(OnlineTests.RunUntil(() => Count(GameServerStateBase.CoinsID()) == coins, 5), "the price did not come back");
                    Assert.Equal(0, Count(Plank));
                }
                finally
                {
                    DeletePutAside(run);
                }
            }
        }

        /// <summary>
        /// B has A's market open when another player buys the listing: B's buy is answered sold and
        /// the market is shown again with the slot sold, on the same entries as before.
        /// </summary>
        [Fact]
        public void ListingAlreadySoldInTheMarket_ShowsTheMarketAgainOnItsEntries()
        {
            using (OnlineTests.StandIn server = new OnlineTests.StandIn())
            {
                string run = OnlineTests.BootOnline(server);
                try
                {
                    string seller = SellerListsTwoPlanks(server);
                    NewspaperEntry ad = BuyerOpensTheAd(run, seller);
                    GameMarketBuy_v2 buy = Game.marketBuy(ad.Listing);
                    Social.Click(ad.GetComponentInParent<NewspaperMenuScript>().GetComponentInChildren<NewspaperConfirmationPopup>(), "Visit");
                    MarketMenuUser market = Social.Top<MarketMenuUser>();
                    Assert.True(OnlineTests.RunUntil(() => !market.loadingSpinner.activeSelf, 5), "the seller's market did not come");
                    int entries = market.GetComponentsInChildren<MarketEntryUser>(true).Length + market.GetComponentsInChildren<MarketEntryLocked>(true).Length;
                    AnotherPlayerBuys(server, buy);

                    Entry(market, 0).buyButton.SendMessage("OnClick");
                    Social.Click(Social.Top<MarketBuyConfirmationScript>(), "Confirm");

                    Assert.True(OnlineTests.RunUntil(() => Social.Notification() != null, 5), "no answer came");
                    Assert.Equal(SOLVEDEXLocalization.Instance.getString("NOTIFICATION_MARKET_ITEM_ALREADY_SOLD"), Social.Notification());
                    MarketEntriesListUser list = market.GetComponentInChildren<MarketEntriesListUser>();
                    Assert.True(OnlineTests.RunUntil(() => list.CurrentPlayerMarket.isSold(0), 5), "the market was not shown again");
                    Assert.Equal(entries, market.GetComponentsInChildren<MarketEntryUser>(true).Length + market.GetComponentsInChildren<MarketEntryLocked>(true).Length);
                    Assert.Equal(0, Count(Plank));
                }
                finally
                {
                    DeletePutAside(run);
                }
            }
        }
    }
}
