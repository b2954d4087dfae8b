/*
 * Client-side subclasses of shared response commands, each running its base class's
 * internalProcess first and only then raising a matching trigger on GameServerState.Instance, so
 * listeners see the result of the base processing. The market-paper, redemption-code and friends
 * responses raise their trigger only when GameServerStateBase.isForFrontEnd is set. The market-buy
 * and friend-help responses raise theirs without that check.
 */
using Game.Shared;
using Game.Shared.Command;
using Market;

namespace Game{
 class ClientResponseMarketPaper: ResponseMarketPaper{

     public ClientResponseMarketPaper(){
     }

     public ClientResponseMarketPaper(NewsPaper paper, ServerTime when) : base(paper, when) {
     }

     public override void internalProcess(PlayerState player, MetricsData additionalMetricsData){
         base.internalProcess(player, additionalMetricsData);

         if(GameServerStateBase.isForFrontEnd){
             GameServerState.Instance.triggerMarketUpdate();
         }
     }
 }

 class ClientResponseMarketBuy_v2: ResponseMarketBuy_v2{

     public ClientResponseMarketBuy_v2(){
     }

     public override void internalProcess(PlayerState player, MetricsData additionalMetricsData){
         base.internalProcess(player, additionalMetricsData);
         
         // Passes this response itself, so the handler can read its fields, and unlike the paper
         // and friends responses this runs whatever isForFrontEnd holds.
         GameServerState.Instance.triggerMarketPurchaseResponseReceived(this);
     }
 }

 class ClientResponseOrderHelpFriend: ResponseOrderHelpFriend{

     public ClientResponseOrderHelpFriend(){
     }

     public override void internalProcess(PlayerState player, MetricsData additionalMetricsData){
         base.internalProcess(player, additionalMetricsData);
         
         GameServerState.Instance.triggerSkyboatHelpResponseReceieved();
     }
 }

 class ClientResponseRedemptionCodeCheck: ResponseRedemptionCodeCheck{

     public ClientResponseRedemptionCodeCheck(){
     }

     public override void internalProcess(PlayerState player, MetricsData additionalMetricsData){
         base.internalProcess(player, additionalMetricsData);

         // The referral validation screen waits for this answer; no rewards means an unknown code.
         if(GameServerStateBase.isForFrontEnd){
             // rewardItems is inherited from ResponseRedemptionCodeCheck and is read only after
             // the base processing has run.
             GameServerState.Instance.triggerCodeEntryResponseReceived(rewardItems);
         }
     }
 }

 class ClientResponseGetFriends: ResponseGetFriends{

     public ClientResponseGetFriends(){
     }

     public ClientResponseGetFriends(System.Collections.Generic.SortedDictionary<string, Friend> friends, ServerTime when) : base(friends, when){
     }

     public override void internalProcess(PlayerState player, MetricsData additionalMetricsData){
         base.internalProcess(player, additionalMetricsData);

         if(GameServerStateBase.isForFrontEnd){
             GameServerState.Instance.triggerFriendsUpdate();
         }
     }
 }

}
