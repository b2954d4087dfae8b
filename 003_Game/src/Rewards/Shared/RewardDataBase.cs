/*
 * A grant of some amount of a database item, tracked through a claim that may be partial and
 * stored as JSON. Fields are filled by a constructor or fromJson, written back by toJson and
 * updated by claim. A claimed_on of 0 means the reward has not been fully claimed.
 */
using System;
using javax.json;
using UnityEngine;
using Game.Shared;

namespace Rewards.Shared
{
	public class RewardDataBase
	{
		///
		/// Serialization keys
		///

		protected static String ID_KEY = "id";
		protected static String SOURCE_KEY = "source";
		protected static String DBID_KEY = "dbid";
		protected static String TRANSACTION_KEY = "transaction";
		protected static String AMOUNT_KEY = "amount";
		protected static String CLAIMED_AMOUNT_KEY = "amount_claimed";
		protected static String CREATED_ON_KEY = "created";
		protected static String CLAIMED_ON_KEY = "claimed";

		//
		// members
		//
		protected String rewardId;
		protected string 	source;
		protected string 	transaction_id;
		protected int 	dbid;
		protected int 	amount;
		protected int 	amount_claimed;
		protected long 	created_on;//endianness doesn't matter because we serialize to json
		protected long 	claimed_on;//endianness doesn't matter because we serialize to json

		public RewardDataBase()
		{
		}

		public RewardDataBase(int dataFormat, JsonObject json)
		{
			fromJson( dataFormat, json );
		}

		/// <summary>
		/// The currency argument is stored as dbid; a new reward starts with nothing claimed and
		/// claimed_on at 0.
		/// </summary>
		public RewardDataBase(String rewardId, string source, string transaction_id, int currency, int amount, long created_on)
		{
			this.rewardId	= rewardId;
			this.source		= source;
			this.dbid		= currency;
			this.transaction_id=transaction_id;
			this.amount		= amount;

			this.created_on	= created_on;
			this.claimed_on	= 0;
			this.amount_claimed= 0;
		}

		//
		// Data access
		//

		public String getRewardID()					{   return rewardId;		}
		public int	getAmount()						{	return amount;			}
		public int	getAmountClaimed()				{	return amount_claimed;	}
		public int	getDBID()						{	return dbid;			}
		public String getTransactionID()			{   return transaction_id;	}

		public string getSource()					{   return source;			}
		public long	getDateCreated()				{	return created_on;		}
		public long getDateClaimed()				{	return claimed_on;		}

		//
		// Serialization
		//

		public JsonObjectBuilder toJson()
		{
			// All eight keys are always written, so the output carries every key that fromJson
			// requires.
			var json = GameServerStateBase.getJsonFactory().createObjectBuilder();
			json.add( ID_KEY, 		rewardId		);
			json.add( SOURCE_KEY,	source			);
			json.add( DBID_KEY,		dbid			);
			json.add( TRANSACTION_KEY, transaction_id);
			json.add( AMOUNT_KEY,	amount			);
			json.add( CREATED_ON_KEY,created_on 	);
			json.add( CLAIMED_ON_KEY,claimed_on		);
			json.add( CLAIMED_AMOUNT_KEY,amount_claimed);

			return json;
		}

		public void fromJson(int versionCode, JsonObject json)
		{
			// Every key except amount_claimed is read without a containsKey check and must be
			// present.
			rewardId			= 			json.getString( ID_KEY		);
			source				= 			json.getString( SOURCE_KEY	);
			dbid				= 			json.getInt   ( DBID_KEY	);
			transaction_id		=			json.getString( TRANSACTION_KEY   );
			amount				= 			json.getInt   ( AMOUNT_KEY	);
			created_on			= (long)	(json.getJsonNumber( CREATED_ON_KEY ).longValue());
			claimed_on			= (long)	(json.getJsonNumber( CLAIMED_ON_KEY ).longValue());

			// careful about backwards compatibility
			if(json.containsKey(CLAIMED_AMOUNT_KEY))
				amount_claimed	= json.getInt(CLAIMED_AMOUNT_KEY);
			else
			{
				// older data without a claimed amount was redeemed in a single shot
				if(claimed_on != 0)
					amount_claimed = amount;
				else
					amount_claimed = 0;
			}
		}

		/// <summary>
		/// Depends only on claimed_on, so a partially claimed reward still reports false.
		/// </summary>
		public bool claimed() {
			return claimed_on != 0;
		}

		/// <summary>
		/// claimedAmount replaces the claimed total rather than adding to it, so callers pass the
		/// running total. With amount 10, claim(4, T1) stores 4 and claimed() stays false;
		/// claim(10, T2) then sets claimed_on to T2. A timestamp of 0 leaves the reward unclaimed.
		/// </summary>
		public void claim(int claimedAmount, long timestamp)
		{
			amount_claimed= claimedAmount;

			// if an entire share is claimed then set the time
			if (amount_claimed >= amount)
			{
				claimed_on = timestamp;
			}
		}
	}
}
