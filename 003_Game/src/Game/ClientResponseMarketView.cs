using Game.Shared.Command;
using Market;

namespace Game {
    class ClientResponseMarketView : ResponseMarketView {

        public ClientResponseMarketView() : base() {
        }

        public ClientResponseMarketView(Market.PlayerMarket market, Game.Shared.ServerTime when) : base(market, when) {
        }

        public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
            base.internalProcess(player, additionalMetricsData);

            // Runs only on the front end.
            if(Game.Shared.GameServerStateBase.isForFrontEnd) {
                //INFO:  We want to mark some ads as sold if the last viwed paper has our own ad in it, and that ad is different from the one that we have in our market.
                NewsPaper paper = GameServerState.Instance.getLastViewedPaper();
                if (paper != null) {
                    foreach (PaperListing pl in paper.ads) {
                        // Only the player's own ads are checked against their current market.
                        if (pl.owner.user == market.owner.user) {
                            MarketListing ml;
                            if (market.listings.TryGetValue(pl.listing.marketSlot, out ml)) {
                                // A different count, item or price in the same slot counts as a
                                // sale. So does the slot no longer being there.
                                if (ml.count != pl.listing.count || ml.itemId != pl.listing.itemId || ml.price != pl.listing.price) {
                                    pl.status = ListingStatus.SOLD;
                                }
                            } else {
                                pl.status = ListingStatus.SOLD;
                            }
                        }
                    }
                }
                // Fires even when no paper was viewed, so the market display still refreshes.
                GameServerState.Instance.triggerMarketUpdate();
            }
        }
    }
}
