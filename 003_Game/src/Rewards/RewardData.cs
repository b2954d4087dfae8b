/*
 * Game-side reward record whose three constructors, empty, JSON and explicit fields, all pass
 * straight through to RewardDataBase.
 */
using System;
using Rewards;
using Rewards.Shared;
using javax.json;
using Game.Shared;
using Game;

namespace Rewards
{
    public class RewardData : RewardDataBase
    {
        public RewardData()
            : base()
        {
        }

        public RewardData(int dataFormat, JsonObject json)
            : base(dataFormat, json)
        {
        }

        public RewardData(String rewardId, String source, String transaction_id, int currency, int amount, long created_on)
            : base(rewardId, source, transaction_id, currency, amount, created_on)

        {
        }
    }
}
