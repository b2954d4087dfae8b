/*
 * Swaps one favorite monster, or none, for randomly chosen favorites and fires a quest event for
 * each newly marked monster. Processing acts only when the static data version is at least 9912.
 * The ids to remove are gathered first and passed to player.selectRandomFavoriteMonsters for the
 * new picks. The old ones are then unmarked before the new ones are marked.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
	public class GameEntityRefreshFavorite : ServerEntityCommand
	{
		public const int commandCode = 1111;

		public GameEntityRefreshFavorite() { }
		
		public GameEntityRefreshFavorite(ServerTime when, int instanceId) : base(when, instanceId) { }
		public override int commandType()
		{
			return commandCode;
		}
		public override string commandName()
		{
			return "refresh_favorite";
		}

		protected override ServerCommand.ValidationCode checkValidity(PlayerState player)
		{
			// Ids of zero or less skip the entity lookup entirely; only a positive id must name an
			// existing monster.
			if (instanceId > 0)
			{
				WorldEntity ent = GameServerState.Instance.findItemInstance(instanceId);
				if (ent != null)
				{
					if(ent.getStaticData().getType() == EntityType.MONSTER)
					{
						return ServerCommand.ValidationCode.SUCCESS;
					}
					else
					{
						return ServerCommand.ValidationCode.INCORRECT_OBJECT_TYPE;
					}
						
				}
				else
				{
					return ServerCommand.ValidationCode.NO_ITEMS_FOUND;
				}
			}
			else
			{
				return ServerCommand.ValidationCode.SUCCESS;
			}
		}
		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData)
		{
			if(GameServerState.Instance.getStaticDataVersion() >= 9912)
			{
				List<int> removedEntities = new List<int>();
				List<Monster> monsters = player.getFavoriteMonsters();

				// Collects favorites whose instance id equals the command's id; if that monster is
				// not a favorite, the list stays empty.
				for(int i = 0; i < monsters.Count; i++)
				{
					Monster m = monsters[i];
					if(m.getInstanceId() == instanceId)
					{
						removedEntities.Add(m.getInstanceId());
					}
				}

				// Called before any flag changes, so it sees the current set of favorites.
				List<int> newEntities = player.selectRandomFavoriteMonsters(removedEntities);
				for(int i = 0; i < removedEntities.Count; i++)
				{
					favoriteMonster(player, GameServerState.Instance.findItemInstance(removedEntities[i]), false);
				}
				for(int i = 0; i < newEntities.Count; i++)
				{
					favoriteMonster(player, GameServerState.Instance.findItemInstance(newEntities[i]), true);
				}
			}
		}

		private void favoriteMonster(PlayerState player, WorldEntity ent, bool favorite)
		{
			// A null entity or one that is not a Monster is skipped, so an id that no longer
			// resolves does not throw here.
			if(ent is Monster)
			{
				Monster m = ent as Monster;
				if(m != null)
				{
					m.favoriteMonster(favorite);
					if(favorite)
					{
						GameServerState.Instance.getQuestManager().triggerEvent(player, GameServerState.Instance.getTime(), new QuestEvent(QuestEventName.MONSTER_BONUS_ASSIGNED, (long)m.getStaticData().getDatabaseID()));
					}
				}
			}
		}
	}
}
