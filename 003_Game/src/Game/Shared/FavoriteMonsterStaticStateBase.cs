/*
 * Tuning values for favorite monsters. They cover how many favorites a player may pick, how many
 * are chosen at random, a lockout in seconds, and gold and XP multipliers stored as integer
 * hundredths. One constructor sets fixed defaults and the other reads every key from JSON. toJson
 * writes the same keys and returns the builder unbuilt, so a caller can add more keys first.
 */
using UnityEngine;

using javax.json;

using Sirenix.OdinInspector;

namespace Game.Shared
{
	public class FavoriteMonsterStaticStateBase : ScriptableObject
	{
		protected const string MAX_PLAYER_FAVORITES_KEY = "maxPlayerFavorites";
        protected const string MAX_RANDOM_FAVORITES_KEY = "maxRandomFavorites";
        protected const string FAVORITE_LOCKOUT_KEY = "favoriteLockout";
        protected const string GOLD_MULTIPLIER_KEY = "goldMultiplier";
        protected const string XP_MULTIPLIER_KEY = "xpMultiplier";

        /// Properties
        [ShowInInspector]
        public int maxPlayerFavorites;
        [ShowInInspector]
        public int maxRandomFavorites;
        [ShowInInspector]
        public int lockoutTimer;


        /// Percentages in terms of Ints, e.g. 150 -> 1.5 -> 50% increase
        [SerializeField, HideInInspector]
        int internalGoldMultiplier;
        [SerializeField, HideInInspector]
        int internalXpMultiplier;

        #region Constructors
        /// <summary>
        /// Defaults are one player favorite, three random favorites, an 86400-second lockout, and
        /// both multipliers at 150, which means 1.5. dataFormat is not used.
        /// </summary>
        public FavoriteMonsterStaticStateBase( int dataFormat )
        {
            maxPlayerFavorites = 1;
            maxRandomFavorites = 3;
            lockoutTimer = 86400;   // 1 day
            internalGoldMultiplier = 150;
            internalXpMultiplier = 150;
        }

        /// <summary>
        /// Every key is read unconditionally, with no fallback values.
        /// </summary>
        public FavoriteMonsterStaticStateBase( int dataFormat, JsonObject json )
        {
            maxPlayerFavorites = json.getInt( MAX_PLAYER_FAVORITES_KEY );
            maxRandomFavorites = json.getInt( MAX_RANDOM_FAVORITES_KEY );
            lockoutTimer = json.getInt( FAVORITE_LOCKOUT_KEY );
            internalGoldMultiplier = json.getInt( GOLD_MULTIPLIER_KEY );
            internalXpMultiplier = json.getInt( XP_MULTIPLIER_KEY );
        }
        #endregion

        /// <summary>
        /// Divides by 100f, so a stored 150 gives 1.5 and 100 gives 1.0; xpMultiplier below works
        /// the same way.
        /// </summary>
        [HideInInspector]
        public float goldMultiplier { get { return (internalGoldMultiplier / 100f); } }
        [HideInInspector]
        public float xpMultiplier { get { return (internalXpMultiplier / 100f); } }

        public virtual JsonObjectBuilder toJson()
        {
            JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();
            builder.add( MAX_PLAYER_FAVORITES_KEY, maxPlayerFavorites );
            builder.add( MAX_RANDOM_FAVORITES_KEY, maxRandomFavorites );
            builder.add( FAVORITE_LOCKOUT_KEY, lockoutTimer );
            builder.add( GOLD_MULTIPLIER_KEY, internalGoldMultiplier );
            builder.add( XP_MULTIPLIER_KEY, internalXpMultiplier );
            return builder;
        }
    }
}
