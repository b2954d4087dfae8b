/*
 * Sets or clears a monster's favorite flag. Validation refuses while visiting and returns
 * NO_ITEMS_FOUND below static data version 9640; processing is gated on the same version.
 * Favoriting needs the flag unset and fewer counted favorites than the static maximum.
 * Unfavoriting needs an existing favorite lockout that is no longer active.
 */
using javax.json;

namespace Game.Shared.Command {
	public class GameEntityFavorite : ServerEntityCommand {
		public const int commandCode = 1110;
		protected bool favorite = false;

		public GameEntityFavorite() {
		}

		public GameEntityFavorite(ServerTime when, int instanceId, bool favorite) : base(when, instanceId) {
			this.favorite = favorite;
		}

		public override int commandType() {
			return (GameEntityFavorite.commandCode);
		}

		public override string commandName() {
			return ("entity_favorite");
		}

		public override JsonObjectBuilder buildJson() {
			JsonObjectBuilder builder = base.buildJson();
			builder.add(MONSTER_FAVORITE_KEY, this.favorite);
			return (builder);
		}

		public override void fromJson(JsonObject json) {
			base.fromJson(json);
			this.favorite = json.getBoolean(MONSTER_FAVORITE_KEY);
		}

		protected override ValidationCode checkValidity(PlayerState player) {
			// Disabling during visiting issues found
			if (GameServerState.Instance.isVisiting()) {
				return ValidationCode.IS_VISITING;
			}

			if (GameServerState.Instance.getStaticDataVersion() >= 9640) {
				var item = player.findItemInstance(this.instanceId);
				if (item != null) {
					if (item.getStaticData().getType() == EntityType.MONSTER) {
						var monster = item as Monster;
						if ((this.favorite && CanFavoriteMonster(monster)) ||
						    (!this.favorite && CanUnfavoriteMonster(monster))) {
							return ValidationCode.SUCCESS;
						}
						else if (!this.favorite && !CanUnfavoriteMonster(monster)) {
							return ValidationCode.INVALID_TIME;
						}
						else {
							return ValidationCode.LIMIT_EXCEEDED;
						}
					}
					else {
						return ValidationCode.INCORRECT_OBJECT_TYPE;
					}
				}
			}

			return ValidationCode.NO_ITEMS_FOUND;
		}

		public override void internalProcess(PlayerState player, MetricsData additionalMetricsData) {
			if (GameServerState.Instance.getStaticDataVersion() >= 9640) {
				var item = player.findItemInstance(this.instanceId);
				if (item != null && item.getStaticData().getType() == EntityType.MONSTER) {
					var monster = item as Monster;
					monster.favoriteMonster(this.favorite);
				}
			}
		}

		private bool CanUnfavoriteMonster(Monster m) {
			// A favorite with no lockout at all cannot be unfavorited.
			return m.getFavorite() && (m.getFavoriteLockout() != null && !m.getFavoriteLockout().isActiveAt(this.when));
		}

		private bool CanFavoriteMonster(Monster m) {
			var current = 0;
			var allFavMonsters = GameServerState.Instance.getPlayerFavoriteMonsters();

			// Only favorites whose lockout has a valid start time count toward the limit; with a
			// maximum of 3 and 3 such monsters, another favorite is refused.
			for (int i = 0; i < allFavMonsters.Count; ++i) {
				var monster = allFavMonsters[i];
				if (monster.getFavoriteLockout() != null) {
					if (monster.getFavoriteLockout().startTime().isValid()) {
						current++;
					}
				}
			}

			return !m.getFavorite() &&
			       current < GameServerState.Instance.getStaticData().getPlayerStaticState().getFavoriteMonsterState()
				       .maxPlayerFavorites;
		}
	}
}
