/*
 * Runs crafting items one after another from a single start time: an item is finished once the
 * time since startTime passes the summed durations of it and every item before it. addQueue moves
 * startTime when the queue is empty or has run out, pop advances it by the finished item's time,
 * and internalSpeedup pulls it earlier. The slot count, an RNG and an optional int array travel
 * alongside and round-trip through the JSON constructor and toJson. On the front end, the
 * notification methods schedule or cancel a local notice for when the queue ends.
 */
namespace Game.Shared
{
using System.Collections.Generic;

public class CraftingQueueBase
{
	protected const string QUEUE_KEY = "queue";
	protected const string START_TIME_KEY = "start";
	protected const string SLOT_COUNT_KEY = "slots";
	protected const string RNG_KEY = "rng";
	protected const string SPECIALIZED_KEY = "specialized";

	/// <summary>
	/// Start of the first queued item; each item ends at startTime plus the summed totalTime of
	/// that item and all items before it.
	/// </summary>
	protected ServerTime startTime;
	protected int slotCount;
	protected int[] specializedData;
	protected RNG rng;
	
	protected List<CraftingQueuedItem> queuedItems = new List<CraftingQueuedItem>();

	public CraftingQueueBase()
	{
		this.startTime = new ServerTime();
	}
	
	/// <summary>
	/// The start, slots, rng and queue keys are read without a presence check. The specialized key
	/// is optional, and when it is absent the field stays null, so toJson leaves it out again.
	/// </summary>
	public CraftingQueueBase( int dataFormat, javax.json.JsonObject json)
	{
		startTime = new ServerTime(json.getJsonNumber(START_TIME_KEY).longValue());
		this.slotCount = json.getInt(SLOT_COUNT_KEY);
		rng = new RNG( json.getJsonObject(RNG_KEY) );

		javax.json.JsonArray itemJsonArray = json.getJsonArray(QUEUE_KEY);
		for (int i = 0; i < itemJsonArray.size(); i++)
		{
			queuedItems.Add(new CraftingQueuedItem(dataFormat, itemJsonArray.getJsonObject(i)));
		}
		if(json.containsKey(SPECIALIZED_KEY))
		{
			var dataJsonArray = json.getJsonArray(SPECIALIZED_KEY);
			this.specializedData = new int[dataJsonArray.size()];
			for(int i = 0; i<dataJsonArray.size(); i++)
			{
				this.specializedData[i] = dataJsonArray.getInt(i);
			}
		}
	}
	public void useSeed(int seed)
	{
		this.rng = RNG.create(seed);
	}
	
	public ServerTime getStartTime()
	{
		return this.startTime;
	}
	public void internalSetStartTime(ServerTime when)
	{
		this.startTime = when;
	}
	public int getSlotCount()
	{
		return this.slotCount;
	}
	public void internalSetSlotCount(int val)
	{
		this.slotCount = val;
	}
	public void internalAddSlotCount(int add)
	{
		this.slotCount += add;
	}
	public void internalSetSpecializedData(params int[] data)
	{
		this.specializedData = data;
	}
	public int[] internalGetSpecializedData()
	{
		return this.specializedData;
	}
	public RNG getRNG()
	{
		return this.rng;
	}
	public List<CraftingQueuedItem> internalQueuedItems()
	{
		return this.queuedItems;
	}
	/// <summary>
	/// elapsed is in milliseconds and item times are in seconds. Returns the cumulative second at
	/// which the first unfinished item ends: with items of 30 and 60 seconds and elapsed 45000,
	/// 30000 is not past 45000 but 90000 is, so the result is 90. When every item is finished it
	/// returns the full sum, and 0 for an empty queue.
	/// </summary>
	public int totalSecondsForNextItem(long elapsed)
	{
		int sum = 0;
		for(int i=0;i<this.queuedItems.Count;i++)
		{
			sum += this.queuedItems [i].totalTime;
			if(sum*1000 > elapsed)
			{
				return sum;
			}
		}
		return sum;
	}
	/// <summary>
	/// Milliseconds until the current item ends: 90*1000 - 45000 = 45000 in the example above. The
	/// result reaches zero or goes below once the whole queue has run, for example -10000 at
	/// elapsed 100000.
	/// </summary>
	public long remainingTimeForNextItem(long elapsed)
	{
		return totalSecondsForNextItem (elapsed) * 1000L - elapsed;
	}
	/// <summary>
	/// Moving startTime earlier makes every elapsed check see that much more time, so items finish
	/// sooner.
	/// </summary>
	public void internalSpeedup( long speedupTime )
	{
		this.startTime.addTime( -speedupTime );
	}
	
	public void internalClearQueue()
	{
		this.queuedItems.Clear();
	}

	/// <summary>
	/// startTime is left unchanged, so the items behind slotId move up by the removed item's time.
	/// </summary>
	void cancelItem( int slotId, ServerTime when )
	{
		this.queuedItems.RemoveAt(slotId);
	}
	
	public void internalCancelItem( int slotId, ServerTime when )
	{
		this.cancelItem(slotId, when);
	}

	/// <summary>
	/// queueTime is the end of the last queued item, measured from startTime. If the queue is empty
	/// or has already run out, startTime is reset to time minus queueTime, so the new item starts
	/// exactly at time: with items totalling 100 s and 150 s elapsed, startTime is put 100 s before
	/// time. Otherwise startTime stays and the new item starts when the last one ends.
	/// </summary>
	void addQueue(int recipeId, int totalTime, ServerTime time)
	{
		int queueTime = 0;
		for(int i=0; i<this.queuedItems.Count; i++)
		{
			queueTime += this.queuedItems[i].totalTime;
		}
		
		if(this.queuedItems.Count == 0 || startTime.elapsedSeconds(time) > queueTime)
		{
			this.startTime.internalSetTime(time.getLong());
			this.startTime.addSeconds(-queueTime);
		}

		this.queuedItems.Add(new CraftingQueuedItem(recipeId, totalTime));
	}

	void addQueue( int recipeId, int timeReq, ServerTime time, double timeModifier )
	{
		// The time is divided by the modifier and truncated, so 100 / 1.5 gives 66 seconds.
		addQueue(recipeId, (int)(timeReq / timeModifier), time);
	}

	public void internalAddQueueTotalTime(RecipeStatic recipe, ServerTime time, int totalTime)
	{
		this.addQueue(recipe.getDatabaseID(), totalTime, time);
	}
	
	public void internalAddQueue(RecipeStatic recipe, ServerTime time, double timeModifier)
	{
		this.addQueue(recipe.getDatabaseID(), recipe.getBaseTime(), time, timeModifier);
	}

	/// <summary>
	/// Builds at most one notice, and none when 1 second or less is left. For the breeding ground
	/// and the hatchery, the notice is tied to the recipe's first MONSTER reward, with none if
	/// there is no such reward. For any other structure, it is tied to one unit of the structure's
	/// own entity.
	/// </summary>
	private List<SOLVEDEXNotifications.SOLVEDEXNotificationInfo> GetRequiredNotifications(RecipeStatic recipe, int totalQueuedSeconds, Structure structure)
	{
		List<SOLVEDEXNotifications.SOLVEDEXNotificationInfo> localNotifications = new List<SOLVEDEXNotifications.SOLVEDEXNotificationInfo>();

		if(totalQueuedSeconds <= 1)
		{
			return localNotifications;
		}

		if(structure.getEntityDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getBreedingGround().getDatabaseID()
		|| structure.getEntityDatabaseID() == GameServerState.Instance.getStaticData().getPlayerStaticState().getHatchery().getDatabaseID())
		{
			for(var i = 0; i < recipe.getRewards().Count; i++)
			{
				if(recipe.getRewards()[i].getStaticData().getType() == EntityType.MONSTER)
				{
					var monster = recipe.getRewards()[i];
					localNotifications.Add(SOLVEDEXNotifications.getNotificationInfo(monster, recipe, totalQueuedSeconds, structure));
					break;
				}
			}
		}
		else
		{
			var ent = new InventoryEntity(structure.getEntityDatabaseID(), 1);
			localNotifications.Add(SOLVEDEXNotifications.getNotificationInfo(ent, recipe, totalQueuedSeconds, structure));
		}

		return localNotifications;
		
	}

	/// <summary>
	/// Runs only on the front end. The time left covers every item in the queue when the method is
	/// called: items of 30 and 60 seconds with 20 seconds elapsed leave 70.
	/// </summary>
	public void handleNotificationLogic(RecipeStatic recipe, ServerTime time, double timeModifier, Structure structure)
	{
		if(!GameServerStateBase.isForFrontEnd)
		{
			return;
		}

		int totalQueuedSeconds = 0;
		for (int i = 0; i < this.queuedItems.Count; i++)
		{
			totalQueuedSeconds += this.queuedItems[i].totalTime;
		}
		// This is the time left until the whole queue finishes; item times already include the modifier.
		totalQueuedSeconds -= (int)this.startTime.elapsedSeconds(time);

		if(totalQueuedSeconds <= 1)
		{
			return;
		}

		var localNotifications = GetRequiredNotifications(recipe, totalQueuedSeconds, structure);

		for(int i = 0; i < localNotifications.Count; i++)
		{
			SOLVEDEXNotifications.scheduleLocalNotification(localNotifications[i]);
		}
	}

	/// <summary>
	/// Rebuilds the notice from the last queued item's recipe and the time left at the current
	/// server time, then cancels that notice.
	/// </summary>
	public void CancelNotifications(Structure structure)
	{
		if(!GameServerStateBase.isForFrontEnd || this.queuedItems.Count == 0)
		{
			return;
		}
		
		int totalQueuedSeconds = 0;
		for (int i = 0; i < this.queuedItems.Count; i++)
		{
			totalQueuedSeconds += this.queuedItems[i].totalTime;
		}
		var remainingTime = (int)(totalQueuedSeconds - this.startTime.elapsedSeconds(GameServerState.Instance.getTime()));

		var recipe = GameServerState.Instance.getStaticData().recipe(this.queuedItems[this.queuedItems.Count-1].recipeId);

		var localNotifications = GetRequiredNotifications(recipe, remainingTime, structure);

		for(int i = 0; i < localNotifications.Count; i++)
		{
			SOLVEDEXNotifications.cancelFutureLocalNotification(localNotifications[i]);
		}

		// If items remain after the cancel, a notice is scheduled again for the items after the
		// one in progress, which the speedup finishes at once.
		if(this.queuedItems.Count > 1)
		{
			// Subtracts the end of the item in progress from the full queue time: items of 30, 60
			// and 20 seconds at 45 seconds elapsed give 110 - 90 = 20 seconds for the items left.
			totalQueuedSeconds -= this.totalSecondsForNextItem(this.startTime.elapsedTime(GameServerState.Instance.getTime()));

			if(totalQueuedSeconds <= 1)
			{
				return;
			}

			localNotifications = GetRequiredNotifications(recipe, totalQueuedSeconds, structure);
			for(int i = 0; i < localNotifications.Count; i++)
			{
				SOLVEDEXNotifications.scheduleLocalNotification(localNotifications[i]);
			}
		}
	}

	public void internalAddCustom(RecipeStatic recipe, int timeReq, ServerTime time, double timeModifer)
	{
		this.addQueue(recipe.getDatabaseID(), timeReq, time, timeModifer);
	}
	public void internalAddCustom(int timeReq, ServerTime time, double timeModifier)
	{
		this.addQueue(timeReq, timeReq, time, timeModifier);
	}

	/// <summary>
	/// Throws on an empty queue, unlike peek. Advancing startTime by the item's time keeps the next
	/// item's start at the moment this one ended.
	/// </summary>
	public CraftingQueuedItem pop()
	{
		CraftingQueuedItem item = this.queuedItems[0];
		this.startTime.addSeconds(item.totalTime);
		this.queuedItems.Remove(item);
		
		return item;
	}

	public CraftingQueuedItem peek()
	{
		if(this.queuedItems.Count > 0)
		{
			return this.queuedItems [0];
		}
		else
		{
			return null;
		}
	}
	
	public javax.json.JsonObject toJson()
	{
		javax.json.JsonObjectBuilder b = GameServerStateBase.getJsonFactory().createObjectBuilder();
		javax.json.JsonArrayBuilder arBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
		foreach (CraftingQueuedItem queuedItem in this.queuedItems)
		{
			arBuilder.add(queuedItem.toJson());
		}
		
		// startTime is stored as its raw long, and the JSON constructor reads it back the same
		// way.
		b.add( START_TIME_KEY, this.startTime.getLong() );
		b.add( SLOT_COUNT_KEY, this.slotCount );
		b.add( RNG_KEY, this.rng.toJson());
		
		b.add( QUEUE_KEY, arBuilder.build() );

		if(this.specializedData != null)
		{
			javax.json.JsonArrayBuilder arrBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
			foreach (int i in this.specializedData)
			{
				arrBuilder.add(i);
			}
			b.add(SPECIALIZED_KEY, arrBuilder.build() );
		}
		return b.build();
		}
		/// <summary>
		/// Raises slotCount to newMinimum when it is below it, so 2 becomes 3 for a minimum of 3;
		/// updateMaximumSlots clamps from above in the same way.
		/// </summary>
		public void updateMinimumSlots(int newMinimum)
		{
		if(this.slotCount < newMinimum)
		{
			this.slotCount = newMinimum;
		}
	}
	public void updateMaximumSlots(int newMax)
	{
		if(this.slotCount > newMax)
		{
			this.slotCount = newMax;
		}
	}
}
}
