/*
 * Client-side subclass of ResponseMarketBuy whose processing override only delegates to the base
 * implementation and adds no behaviour.
 */
using UnityEngine;
using System.Timers;
using Game;
using Game.Shared;
using Game.Shared.Command;

namespace Game
{
	class ClientResponseMarketBuy : ResponseMarketBuy
	{
		public ClientResponseMarketBuy()
			: base()
		{
		}

		public override void internalProcess(PlayerState player, Game.Shared.Command.MetricsData additionalMetricsData)
		{
			base.internalProcess(player, additionalMetricsData);
		}
	}

}
