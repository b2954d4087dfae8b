/*
 * One game event for quest goals: an event name, a long value that goals compare against or
 * collect as unique keys, and a count that Count goals add up. JSON uses the keys e, v and c, with
 * the value stored as a decimal string.
 */
using javax.json;

namespace Game.Shared
{
	public struct QuestEvent
	{
		public const string EVENT_KEY= "e";
		public const string VALUE_KEY= "v";
		public const string COUNT_KEY= "c";


		public QuestEventName eventName;
		public long           value;
		public int 			  count;
		
		public QuestEvent(int dataformat, JsonObject json)
		{
			this.eventName= (QuestEventName)(json.getInt(EVENT_KEY));
			this.value= long.Parse(json.getString(VALUE_KEY));
			this.count= json.getInt(COUNT_KEY);

		}
		
		/// <summary>
		/// Events built in code count once.
		/// </summary>
		public QuestEvent(QuestEventName e, long value)
		{
			eventName= e;
			this.value= value;
			this.count= 1;
		}
		
		public QuestEventName getEvent()
		{
			return eventName;
		}
		public long getValue()
		{
			return value;
		}

		public int getCount()
		{
			return count;
		}

		public void setCount(int count)
		{
			this.count= count;
		}

		public JsonObject toJson()
		{
			JsonObjectBuilder ob= GameServerStateBase.getJsonFactory().createObjectBuilder();
			ob.add(EVENT_KEY, (int)eventName);
			ob.add(VALUE_KEY, value.ToString());
			ob.add(COUNT_KEY, count);
			return ob.build();
		}

	}
}
