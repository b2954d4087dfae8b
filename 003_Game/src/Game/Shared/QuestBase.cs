/*
 * Tracks progress on a quest or achievement. It holds a reference to the static definition, a tree
 * of log nodes that mirrors the definition's goal tree index for index, a timer, an optional
 * history of event batches and a new flag. A quest is set up either fresh from a QuestStatic or
 * restored from JSON, where the definition is rebuilt inline or looked up by ID, and toJsonBuilder
 * writes back the same keys. Incoming events go through processEvent, which keeps only events the
 * goal tree listens for and walks the goals with ProcessEvents and ProcessAtom, updating the log
 * node at the same position. The nested LogLayer1 to LogLayer6 types limit the log tree to six
 * levels.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;

using System;
using OdinExtensions;
using javax.json;

	namespace Game.Shared
	{
		[System.Serializable()]
		public class QuestBase : ScriptableObject
		{
			/// <summary>
			/// JSON keys shared by the JSON init and toJsonBuilder; a saved quest carries either
			/// QUESTDATAID_KEY or QUESTGENERATED_KEY, chosen by isGenerated when writing.
			/// </summary>
			protected const string QUESTDATAID_KEY = "quest_id";
			protected const string QUESTGENERATED_KEY = "questdata";
			protected const string LOG_KEY = "log";
			protected const string TIMER_KEY = "timer";
			protected const string PASSED_EVENTS_KEY = "passed";
			protected const string ISNEW_KEY = "isNew";

			/// <summary>
			/// Keys of each entry in the array built by dictToJson and read by jsonToDict.
			/// </summary>
			protected const string ORDERS_MONSTER_KEY = "monster";
			protected const string ORDERS_QUEST_KEY = "quest";

			
			/// <summary>
			/// Static definition of the quest. It stays null when the ID lookup in the JSON init
			/// fails, while toJsonBuilder, isGenerated and processEvent read it directly and so
			/// expect it to be set.
			/// </summary>
			[ShowInInspector, Expandable]
			public QuestStatic data;
			/// <summary>
			/// Root of the progress tree; child i of each log node holds progress for child i of
			/// the matching goal node in data.goals.
			/// </summary>
			[ShowInInspector, Expandable]
			public LogLayer1 log;

			/// <summary>
			/// Each entry is a whole event batch, unfiltered, that changed the log in processEvent;
			/// it is filled and saved only when the definition has property 8.
			/// </summary>
			public List<QuestEvent[]> passedEvents;
			
			/// <summary>
			/// Default timer, replaced by init when the definition has start or end offsets, or
			/// when the saved JSON carries a timer.
			/// </summary>
			public EventTimer timer= new EventTimer();

			/// <summary>
			/// Starts true; only IsNew or a saved isNew flag changes it.
			/// </summary>
			protected bool isNew= true;
			
			protected QuestBase(){}




			/// <summary>
			/// Sets up a fresh quest with an empty log. When either offset is positive, the timer
			/// runs from now plus StartTime to now plus StartTime plus EndTime, so EndTime is a
			/// length after the start. For example, StartTime 60 and EndTime 300 give a window from
			/// now+60 to now+360 seconds. Otherwise the default timer stays.
			/// </summary>
			protected virtual void init(QuestStatic questStatic)
			{ 
				this.data= questStatic;
				this.log= new LogLayer1();
				
				if(data.EndTime>0 || data.StartTime>0)
				{
					ServerTime start= new ServerTime(GameServerState.Instance.getTime());
					start.addSeconds((int)data.StartTime);
					ServerTime end= new ServerTime(GameServerState.Instance.getTime());
					end.addSeconds((int)(data.StartTime+data.EndTime));
					
					this.timer= new EventTimer(start, end);
				}
			}
			
			


			/// <summary>
			/// Restores a quest from saved JSON. The definition is resolved first because the log
			/// reads data.genericDataType and the event history depends on data.hasProperty(8). A
			/// generated definition is rebuilt from the embedded object. Otherwise the saved ID is
			/// looked up in the achievement table when achievment is true, and in the quest table
			/// when it is false. If the lookup fails, a warning is printed, data stays null and
			/// neither log nor history is loaded, though timer and isNew still are.
			/// </summary>
			protected virtual void init(int dataFormat, JsonObject json, bool achievment)
			{
				if(json.containsKey(QUESTGENERATED_KEY))
				{
					data= QuestStatic.Create(dataFormat, json.getJsonObject(QUESTGENERATED_KEY));
				}
				else
				{
					int qId= json.getInt(QUESTDATAID_KEY);
					if(achievment)
					{
						data= GameServerState.Instance.getStaticData().achievement(qId);
						if(data== null)
						{
							GameServerState.debugPrintWarningCommand("Couldn't find achievement ({0})", qId);
						}
					}
					else
					{
						data= GameServerState.Instance.getStaticData().quest(qId);
						if(data== null)
						{
							GameServerState.debugPrintWarningCommand("Couldn't find quest ({0})", qId);
						}
					}
				}

				if(data== null)
				{
				}
				else
				{
					this.log = new LogLayer1(json.getJsonObject(LOG_KEY), data.genericDataType);
				}


				// Without a saved timer, the default EventTimer from the field initializer stays.
				if(json.containsKey(TIMER_KEY))
				{
					this.timer= new EventTimer(dataFormat, json.getJsonObject(TIMER_KEY));
				}

				// Rebuilds the history as one QuestEvent array per saved inner array, keeping both
				// batch order and event order.
				if(data!= null && data.hasProperty(8) && json.containsKey(PASSED_EVENTS_KEY))
				{
					this.passedEvents= new List<QuestEvent[]>();
					JsonArray passedArray= json.getJsonArray(PASSED_EVENTS_KEY);

					for(int i= 0; i< passedArray.size(); ++i)
					{
						JsonArray arr= passedArray.getJsonArray(i);
						QuestEvent[] events= new QuestEvent[arr.size()];

						for(int j= 0; j< arr.size(); ++j)
							events[j]= new QuestEvent(dataFormat, arr.getJsonObject(j));

						this.passedEvents.Add(events);
					}
				}

				// A missing flag leaves isNew at its initial true.
				if(json.containsKey(ISNEW_KEY))
					isNew= json.getBoolean(ISNEW_KEY);
			}

			/// <summary>
			/// Builds the saved form that the JSON init reads back. Generated definitions (negative
			/// database ID) are embedded whole, while table definitions are stored by ID only. The
			/// log is written against data.goals so each log node is paired with its goal node,
			/// which can pad the log with empty children. History is written only when property 8
			/// is set and the list is non-empty, so an empty history loads back as null.
			/// </summary>
			public virtual JsonObjectBuilder toJsonBuilder()
			{
				JsonObjectBuilder ob= GameServerStateBase.getJsonFactory().createObjectBuilder();
				
				if(isGenerated())
				{
                    ob.add(QUESTGENERATED_KEY, data.toJson());
				}
				else
				{
                    ob.add(QUESTDATAID_KEY, data.getDatabaseID());
				}

				// Serializing a quest without a log also gives it an empty log as a side effect.
				if(log== null)
					log= new LogLayer1();
                ob.add(LOG_KEY, log.toJson(data.goals, data.genericDataType));

                ob.add(TIMER_KEY, timer.toJson());

	            ob.add(ISNEW_KEY, IsNew);

				if(data.hasProperty(8) && passedEvents!= null && passedEvents.Count> 0)
				{
					JsonArrayBuilder events= GameServerStateBase.getJsonFactory().createArrayBuilder();

					for(int i= 0; i< passedEvents.Count; ++i)
					{
						JsonArrayBuilder row= GameServerStateBase.getJsonFactory().createArrayBuilder();
						for(int j= 0; j < passedEvents[i].Length; ++j)
							row.add(passedEvents[i][j].toJson());

						events.add(row);
					}

					ob.add(PASSED_EVENTS_KEY, events);
				}

				return ob;
			}

			public JsonObject toJson()
			{
				return toJsonBuilder().build();
			}

			/// <summary>
			/// Writes each monster key and its quest as one object. SortedDictionary enumerates
			/// keys in ascending order, so the array is sorted by monster key.
			/// </summary>
			public static JsonArray dictToJson(SortedDictionary<int, Quest> orderMap)
			{
				JsonArrayBuilder ordersArray= GameServerStateBase.getJsonFactory().createArrayBuilder();
				
				foreach(KeyValuePair<int, Quest> pair in orderMap)
				{
					JsonObjectBuilder orderJson= GameServerStateBase.getJsonFactory().createObjectBuilder();
					
					orderJson.add(ORDERS_MONSTER_KEY, pair.Key);
					orderJson.add(ORDERS_QUEST_KEY, pair.Value.toJson());
					
					ordersArray.add(orderJson);	
				}
				return ordersArray.build();
			}
			
			/// <summary>
			/// Inverse of dictToJson, restoring each quest with Quest.Create; a repeated monster
			/// key makes SortedDictionary.Add throw ArgumentException.
			/// </summary>
			public static SortedDictionary<int, Quest> jsonToDict(int dataFormat, JsonArray orders)
			{
				SortedDictionary<int, Quest> orderMap= new SortedDictionary<int, Quest>();
				
				for(int i= 0; i < orders.size(); i++)
				{
					JsonObject orderJson = orders.getJsonObject(i);
					orderMap.Add(orderJson.getInt(ORDERS_MONSTER_KEY), Quest.Create(dataFormat, orderJson.getJsonObject(ORDERS_QUEST_KEY), false));
				}
				return orderMap;
			}

			/// <summary>
			/// A negative database ID marks a definition stored inline rather than looked up by ID;
			/// data must be non-null.
			/// </summary>
			public bool isGenerated()
			{
				return data.getDatabaseID()< 0;
			}

			/// <summary>
			/// Compares the event value (left) with the goal value (right). OpAny always passes and
			/// an unknown operator always fails. For example, OpGreaterEqual with left 5 and right
			/// 3 passes, while OpLess with the same values fails.
			/// </summary>
			private static bool Evaluate(QuestGoalBase.OperatorType op, long left, long right)
			{
				switch (op)
				{
					case QuestGoalBase.OperatorType.OpAny: return true;
					case QuestGoalBase.OperatorType.OpEqual: return left== right;
					case QuestGoalBase.OperatorType.OpNotEqual: return left!= right;
					case QuestGoalBase.OperatorType.OpLess: return left< right;
					case QuestGoalBase.OperatorType.OpLessEqual: return left<= right;
					case QuestGoalBase.OperatorType.OpGreater: return left> right;
					case QuestGoalBase.OperatorType.OpGreaterEqual: return left>= right;
					default: return false;
				}
			}

			public bool IsNew
			{
				get { return isNew; }
				set { isNew= value; }
			}

			/// <summary>
			/// Builds a new list on every read from the event names the goal tree collects; the
			/// list is empty when there is no definition.
			/// </summary>
			public List<QuestEventName> Events
			{
				get
				{
					List<QuestEventName> result= new List<QuestEventName>();
					if(data!= null)
						data.goals.CollectEvents(result);

					return result;
				}
			}

			/// <summary>
			/// Completion is the root log node's result; with no log, the quest counts as not done.
			/// </summary>
			public bool IsDone
			{
				get
				{
					if (log== null)	return false;
					return log.result;
				} 
			}

			/// <summary>
			/// Marks every existing log node true, depth first; it adds no log nodes for goals that
			/// have none yet.
			/// </summary>
			public void recursivelyComplete()
			{
				if(log!= null)
					this.recursivelyComplete(log);
			}

			/// <summary>
			/// Recursion ends at nodes whose Count is zero, which always holds for LogLayer6.
			/// </summary>
			protected void recursivelyComplete(LogLayerBase logLayer)
			{
				logLayer.result= true;
				for(int i= 0; i< logLayer.Count; ++i)
					recursivelyComplete(logLayer.get(i));
			}

			/// <summary>
			/// Processes the event.
			/// </summary>
			/// <returns><c>true</c>, if event was processed, <c>false</c> otherwise.</returns>
			/// <param name="questEvents">Quest events.</param>
			/// <param name="completedGoal">Completed goal.</param>
			public bool processEvent(QuestEvent[] questEvents, ref QuestGoalBase completedGoal)
			{
				// Real run: the stored log is updated and the result says whether it changed.
				return processEvent(questEvents, false, ref completedGoal);
			}

			/// <summary>
			/// Runs one event batch against the goal tree. With testOnly, the work happens on a
			/// deep copy of the log, so the stored log is untouched and the result says whether the
			/// goal tree would be satisfied. Otherwise the stored log is updated and the result
			/// says whether it changed. Events whose names the goal tree does not use are dropped
			/// first; if none remain, false is returned. completedGoal receives the goal most
			/// recently matched during the walk.
			/// </summary>
			public bool processEvent(QuestEvent[] questEvents, bool testOnly, ref QuestGoalBase completedGoal)
			{
				// A missing log is created on the stored quest even in a test run, before the copy
				// is made.
				if(log== null)
					this.log= new LogLayer1();

				LogLayer1 logLayer= testOnly ? new LogLayer1(log) : log;

				List<QuestEventName> eventNames = Events;
				List<QuestEvent> questEventsList= new List<QuestEvent>();

				foreach(QuestEvent ev in questEvents)
				{
					if(eventNames.Contains(ev.getEvent()))
					{
						questEventsList.Add(ev);
					}
				}

				if (questEventsList.Count > 0)
				{
					bool changedLog= false;
					// setResult is always true here; in a test run the writes land on the copy.
					bool result= ProcessEvents(ref changedLog, questEventsList, data.goals, logLayer, true, ref completedGoal);
					// The caller's whole array is recorded, including events the filter dropped.
					if(changedLog && !testOnly && data.hasProperty(8))
					{
						if(passedEvents== null)
							passedEvents= new List<QuestEvent[]>();

						passedEvents.Add(questEvents);
					}

					return testOnly ? result : changedLog;
				}
				
				return false;
			}

			/// <summary>
			/// Checks one leaf goal against the filtered events. A node whose result is already
			/// true returns true without looking at events. Otherwise each event with the goal's
			/// name is compared by Evaluate, and the loop stops at the first event that leaves the
			/// goal satisfied, so later events in the batch are not counted. When setResult is
			/// false, counters and the result are computed but not stored.
			/// </summary>
			public static bool ProcessAtom(ref bool changedLog, List<QuestEvent> questEvents, QuestGoalBase goalLayer, LogLayerBase logLayer, bool setResult, ref QuestGoalBase completedGoal)
			{
				bool state= logLayer.result;
				for (int i = 0; !state && i < questEvents.Count; i++)
				{
					QuestEventName goalEventName= goalLayer.eventName;
					if (!goalEventName.Equals(questEvents[i].getEvent()))
						continue;

					QuestGoalBase.OperatorType op= goalLayer.eventOperator;
					long l= questEvents[i].getValue();
					long r= goalLayer.value;

					state= Evaluate(op, l, r);
					if(state)
					{
						// Count counter: the goal passes once the stored count plus this event's
						// count reaches the target, and the event's count is added when setResult
						// is true. Example: with target 5, stored 3 and two matching events of
						// count 1, the first gives 4 and fails, and the second gives 5 and passes.
						// completedGoal is set here even when the target is not yet reached.
						if(goalLayer.count.type == QuestGoalBase.CounterType.Count && goalLayer.count.count>= 1)
						{
							if(logLayer.count+ questEvents[i].getCount() < goalLayer.count.count)
								state= false;

							completedGoal= goalLayer;

							if(setResult)
							{
								logLayer.count+= questEvents[i].getCount();
								changedLog= true;
							}
						}
						else if(goalLayer.count.type == QuestGoalBase.CounterType.Unique && goalLayer.count.count>= 1)
						{
							// Unique counter: the event value is the unique key, and the goal
							// passes when the number of distinct values, including this one,
							// reaches the target. Example: with target 3 and stored {7, 9}, value
							// 7 is not new and 2 is below 3, so it fails; value 4 makes 3 and
							// passes, storing {7, 9, 4}. In a pass that does not store, a null
							// list counts as empty and is not created.
							if(setResult && logLayer.uniques== null)
							{
								logLayer.uniques= new List<long>();
							}
							long val= questEvents[i].getValue();
							bool uniqAdded= (logLayer.uniques== null || !logLayer.uniques.Contains(val));
							
							if(uniqAdded)
							{
								if((logLayer.uniques == null ? 0 : logLayer.uniques.Count) + 1 < goalLayer.count.count)
									state= false;
							}
							else if(logLayer.uniques.Count < goalLayer.count.count)
							{
								state= false;
							}
							
							if(setResult && uniqAdded)
							{
								logLayer.uniques.Add(val);
								changedLog= true;
							}
						}
						else if(goalLayer.count.type == QuestGoalBase.CounterType.Collect && goalLayer.Value is ICountable && ((ICountable)goalLayer.Value).getCount() < goalLayer.count.count)
						{
							state= false;
						}

						if(state)
						{
							completedGoal= goalLayer;
						}

						// changedLog is raised whenever the computed state differs from the stored
						// result, even in a pass that does not store it.
						if(logLayer.result!= state)
							changedLog= true;

						if(setResult)
							logLayer.result= state;
					}
				}
				return state;
			}


			/// <summary>
			/// Processes the events.
			/// </summary>
			/// <returns><c>true</c>, if event was processed, <c>false</c> otherwise.</returns>
			/// <param name="questEvents">Quest events.</param>
			/// <param name="goalsObject">Goals object.</param>
			/// <param name="logLayer">Log layer.</param>
			/// <param name="completedGoal">Completed goal.</param>
			public static bool ProcessEvents(ref bool changedLog, List<QuestEvent> questEvents, QuestGoalBase goalsObject, LogLayerBase logLayer, bool setResult, ref QuestGoalBase completedGoal)
			{
				// Walks one goal node and its log node together, and event leaves go to
				// ProcessAtom. A composite node whose stored result is already true returns true
				// without visiting children. Otherwise children are visited in order, each with
				// the log child at the same index. log.get(i) appends an empty child when the log
				// is one short, so the log grows to match the goals. The compound &= and |=
				// operators do not short-circuit, so every child is processed even after the
				// outcome is settled.
				bool state= false;
				
				if(goalsObject.isEvent())
				{
					state= QuestBase.ProcessAtom(ref changedLog, questEvents, goalsObject, logLayer, setResult, ref completedGoal);
				}
				else
				{
					QuestGoalBase.GoalType typeLogical= goalsObject.goalType;

					state= logLayer.result;
					if (!state)
					{
						state= true;
						// Unknown goal types fall through to CompleteAll. CompleteAll and
						// CompleteAny always store child progress. BooleanAND evaluates its direct
						// children without storing their results, and BooleanOR stores child
						// progress only when this call stores. Only the Boolean types report this
						// node itself as completedGoal.
						switch (typeLogical)
						{
							default:
							case QuestGoalBase.GoalType.CompleteAll:
								state= true;
								for (int i= 0; goalsObject.HasGoals && i < goalsObject.Count; i++)
									state&= ProcessEvents(ref changedLog, questEvents, goalsObject.get(i), logLayer.get(i), true, ref completedGoal);
								break;
							case QuestGoalBase.GoalType.CompleteAny:
								state= false;
								for (int i= 0; goalsObject.HasGoals && i < goalsObject.Count; i++)
									state|= ProcessEvents(ref changedLog, questEvents, goalsObject.get(i), logLayer.get(i), true, ref completedGoal);
								break;
							case QuestGoalBase.GoalType.BooleanAND:
								state= true;
								for (int i = 0; goalsObject.HasGoals && i < goalsObject.Count; i++)
									state &= ProcessEvents(ref changedLog, questEvents, goalsObject.get(i), logLayer.get(i), false, ref completedGoal);
								if (state)
									completedGoal= goalsObject;
								break;
							case QuestGoalBase.GoalType.BooleanOR:
								state= false;
								for (int i = 0; goalsObject.HasGoals && i < goalsObject.Count; i++)
									state |= ProcessEvents(ref changedLog, questEvents, goalsObject.get(i), logLayer.get(i), true && setResult, ref completedGoal);
								if (state)
									completedGoal= goalsObject;
								break;

						}
						
						// A Count counter above 1 makes the node need that many successful calls:
						// each success adds one, and the node stays false until the target is
						// reached. For example, target 3 gives counts 1, 2 and 3, and only the
						// third stores true. Under CompleteAll, children already stored true pass
						// at once on later calls. A failed call stores nothing on this node.
						if(setResult && state)
						{
							if(goalsObject.count.type == QuestGoalBase.CounterType.Count && goalsObject.count.count> 1)
							{
								logLayer.count++;
								if(logLayer.count < goalsObject.count.count)
                                    state= false;
                            }

							logLayer.result= state;
							changedLog= true;
						}
					}
				}

				return state;
			}

			public QuestStatic getStaticQuest()
			{
				return data;
			}

			public override string ToString()
			{
				if(data != null)
					return data.ToString();
				return base.ToString ();
			}



			/// <summary>
			/// One node of the progress tree, holding the result, a running count for Count
			/// counters and the distinct values seen for Unique counters. Each subclass fixes the
			/// type of its children, so the depth decides the class.
			/// </summary>
			[System.Serializable()]
			public abstract class LogLayerBase
			{
				protected const string RESULT_KEY = "result";
				protected const string COUNT_KEY = "count";
				protected const string GENERIC_DATA_KEY = "data";
				protected const string GOALS_KEY = "goals";


				[ShowInInspector]
				public bool result= false;

				[ShowInInspector]
				public int count= 0;

				[ShowInInspector]
				public List<long> uniques;


				public LogLayerBase(){}

				/// <summary>
				/// Reads a saved node, with count defaulting to 0 when absent. Uniques are read
				/// only for the TYPE_UNIQUE data type; they are saved as strings and parsed with
				/// long.Parse, which throws FormatException on a malformed entry. Children are read
				/// by the subclass constructors.
				/// </summary>
				public LogLayerBase(JsonObject obj, QuestGenericDataType type)
				{
					result= obj.getBoolean(RESULT_KEY);
					count= obj.containsKey(COUNT_KEY) ? obj.getInt(COUNT_KEY) : 0;

					if(obj.containsKey(GENERIC_DATA_KEY))
					{
						JsonArray values= obj.getJsonArray(GENERIC_DATA_KEY);
						if(type==QuestGenericDataType.TYPE_UNIQUE)
						{
							uniques= new List<long>();

							for(int i= 0; i< values.size(); ++i)
							{
								uniques.Add(long.Parse(values.getString(i)));
							}
						}
					}
				}

				/// <summary>
				/// Copies the node's own values. Uniques go into a new list, so a test run on the
				/// copy leaves the source list unchanged. Subclass constructors copy the children.
				/// </summary>
				public LogLayerBase(LogLayerBase source)
				{
					this.result= source.result;
					this.count=	source.count;

					if(source.uniques!= null)
					{
						this.uniques= new List<long>();
						for(int i= 0; i< source.uniques.Count; ++i)
						{
							this.uniques.Add(source.uniques[i]);
						}
					}
				}

				/// <summary>
				/// Writes this node paired with goal node qg. A goal without a counter is given a
				/// default Count counter of 1 on the goal object itself. A Count counter writes
				/// count. A Unique counter writes the unique values as strings, or an empty array
				/// when the data type is not TYPE_UNIQUE or no values exist. Children are written
				/// only when both sides have child lists and the goal has at least one child.
				/// </summary>
				public JsonObject toJson(QuestGoalBase qg, QuestGenericDataType type)
				{
					JsonObjectBuilder ob= GameServerStateBase.getJsonFactory().createObjectBuilder();
					ob.add(RESULT_KEY, result);

					if(qg.count== null)
					{
						qg.count= new QuestGoalBase.Counter();
						qg.count.type= QuestGoalBase.CounterType.Count;
						qg.count.count= 1;
					}

					if(qg.count.type== QuestGoalBase.CounterType.Count && qg.count.count> 0)
					{
						ob.add(COUNT_KEY, count);
					}
					else if(qg.count.type== QuestGoalBase.CounterType.Unique && qg.count.count>0)
					{
						JsonArrayBuilder values= GameServerStateBase.getJsonFactory().createArrayBuilder();

						if(type==QuestGenericDataType.TYPE_UNIQUE && uniques!= null)
						{
							for(int i= 0; i< uniques.Count; ++i)
							{
								values.add(uniques[i].ToString());
							}
						}

						ob.add(GENERIC_DATA_KEY, values.build());

					}
					if(qg.HasGoals && qg.Count != 0 && this.HasGoals)
					{
						JsonArrayBuilder goalsLogArray= GameServerStateBase.getJsonFactory().createArrayBuilder();
						
						// Loops over the goal's children. get(i) appends an empty log child
						// whenever the log has exactly i children, so the written log has as many
						// children as the goal node.
						for(int i= 0; i < qg.Count; ++i)
						{
							goalsLogArray.add(this.get(i).toJson(qg.get(i), type));
						}
						ob.add(GOALS_KEY, goalsLogArray.build());
					}
					

					return ob.build();
				}

				/// <summary>
				/// HasGoals means a child list exists, even an empty one. get and set work on
				/// children by index, and createNested makes an empty child of the next depth.
				/// </summary>
				public abstract bool HasGoals{get;}
				public abstract int Count{get;}
				public abstract LogLayerBase get(int index);
				public abstract void set(int index, LogLayerBase value);

				public abstract LogLayerBase createNested();
			}


			/// <summary>
			/// Root depth; children are LogLayer2.
			/// </summary>
			[System.Serializable()]
			public class LogLayer1 :  LogLayerBase
			{
				[ShowInInspector, UnityEngine.SerializeField]
				protected List<LogLayer2> goals;

				public LogLayer1() : base()
				{
				}

				public LogLayer1(JsonObject obj, QuestGenericDataType type) : base(obj, type)
				{
					if(obj.containsKey(GOALS_KEY))
					{
						JsonArray logArray= obj.getJsonArray(GOALS_KEY);

						goals= new List<LogLayer2>();
						for (int i = 0; i < logArray.size(); i++)
						{
							goals.Add(new LogLayer2(logArray.getJsonObject(i), type));
						}
					}
				}

				public LogLayer1(LogLayer1 source) : base(source)
				{
					if(source.goals!= null)
					{
						goals= new List<LogLayer2>();
						foreach(LogLayer2 l3 in source.goals)
						{
							goals.Add(new LogLayer2(l3));
						}
					}
				}

				public override bool HasGoals
				{
					get { return goals!= null; }
				}

				
				public override int Count
				{
					get { return goals!= null? goals.Count : 0; }
				}

				/// <summary>
				/// Creates the child list on first use. Asking for index Count appends a new empty
				/// child, and a larger index throws from the List indexer. Example: with 2
				/// children, get(2) returns a new third child, while get(3) throws
				/// ArgumentOutOfRangeException.
				/// </summary>
				public override LogLayerBase get(int index)
				{
					if(goals== null)
						goals= new List<LogLayer2>();
					
					if(index == Count)
						goals.Add(this.createNested() as LogLayer2);

					return goals[index];
				}

				/// <summary>
				/// A value of another layer type becomes null through the as cast.
				/// </summary>
				public override void set(int index, LogLayerBase value)
				{
					goals[index]= value as LogLayer2;
				}

				public override LogLayerBase createNested()
				{
					return new LogLayer2();
				}

			}


			/// <summary>
			/// Depth two, with the same lazy child handling as LogLayer1 and LogLayer3 children.
			/// </summary>
			[System.Serializable()]
			public class LogLayer2 :  LogLayerBase
			{
				[ShowInInspector, UnityEngine.SerializeField]
				protected List<LogLayer3> goals;

				public LogLayer2() : base()
				{
				}

				public LogLayer2(JsonObject obj, QuestGenericDataType type) : base(obj, type)
				{
					if(obj.containsKey(GOALS_KEY))
					{
						JsonArray logArray= obj.getJsonArray(GOALS_KEY);

						goals= new List<LogLayer3>();
						for (int i = 0; i < logArray.size(); i++)
						{
							goals.Add(new LogLayer3(logArray.getJsonObject(i), type));
						}
					}
				}

				public LogLayer2(LogLayer2 source)  : base(source)
				{
					if(source.goals!= null)
					{
						goals= new List<LogLayer3>();
						foreach(LogLayer3 l3 in source.goals)
							goals.Add(new LogLayer3(l3));
					}
				}

				public override bool HasGoals
				{
					get { return goals!= null; }
				}
				
				public override int Count
				{
					get { return goals!= null? goals.Count : 0; }
				}
				
				public override LogLayerBase get(int index)
				{
					if(goals== null)
						goals= new List<LogLayer3>();

					if(index == Count)
						goals.Add(this.createNested() as LogLayer3);

					return goals[index];
				}

				public override void set(int index, LogLayerBase value)
				{
					goals[index]= value as LogLayer3;
				}
				
				public override LogLayerBase createNested()
				{
					return new LogLayer3();
				}
			}


			/// <summary>
			/// Depth three; children are LogLayer4.
			/// </summary>
			[System.Serializable()]
			public class LogLayer3 :  LogLayerBase
			{
				[ShowInInspector, UnityEngine.SerializeField]
				protected List<LogLayer4> goals;

				public LogLayer3() : base()
				{
				}
				
				public LogLayer3(JsonObject obj, QuestGenericDataType type) : base(obj, type)
				{
					if(obj.containsKey(GOALS_KEY))
					{
						JsonArray logArray= obj.getJsonArray(GOALS_KEY);
						
						goals= new List<LogLayer4>();
						for (int i = 0; i < logArray.size(); i++)
						{
							goals.Add(new LogLayer4(logArray.getJsonObject(i), type));
						}
					}
				}

				public LogLayer3(LogLayer3 source)  : base(source)
				{
					if(source.goals!= null)
					{
						goals= new List<LogLayer4>();
						foreach(LogLayer4 l3 in source.goals)
							goals.Add(new LogLayer4(l3));
					}
				}

				public override bool HasGoals
				{
					get { return goals!= null; }
				}
				
				public override int Count
				{
					get { return goals!= null? goals.Count : 0; }
				}
				
				public override LogLayerBase get(int index)
				{
					if(goals== null)
						goals= new List<LogLayer4>();

					if(index == Count)
						goals.Add(this.createNested() as LogLayer4);

					return goals[index];
				}

				public override void set(int index, LogLayerBase value)
				{
					goals[index]= value as LogLayer4;
				}
				
				public override LogLayerBase createNested()
				{
					return new LogLayer4();
				}
			}

			/// <summary>
			/// Depth four; children are LogLayer5.
			/// </summary>
			[System.Serializable()]
			public class LogLayer4 :  LogLayerBase
			{
				[ShowInInspector, UnityEngine.SerializeField]
				protected List<LogLayer5> goals;
				
				public LogLayer4() : base()
				{
				}
				
				public LogLayer4(JsonObject obj, QuestGenericDataType type) : base(obj, type)
				{
					if(obj.containsKey(GOALS_KEY))
					{
						JsonArray logArray= obj.getJsonArray(GOALS_KEY);
						
						goals= new List<LogLayer5>();
						for (int i = 0; i < logArray.size(); i++)
						{
							goals.Add(new LogLayer5(logArray.getJsonObject(i), type));
						}
					}
				}

				public LogLayer4(LogLayer4 source)  : base(source)
				{
					if(source.goals!= null)
					{
						goals= new List<LogLayer5>();
						foreach(LogLayer5 l5 in source.goals)
							goals.Add(new LogLayer5(l5));
					}
				}
				
				public override bool HasGoals
				{
					get { return goals!= null; }
				}
				
				public override int Count
				{
					get { return goals!= null? goals.Count : 0; }
				}
				
				public override LogLayerBase get(int index)
				{
					if(goals== null)
						goals= new List<LogLayer5>();

					if(index == Count)
						goals.Add(this.createNested() as LogLayer5);

					return goals[index];
				}

				public override void set(int index, LogLayerBase value)
				{
					goals[index]= value as LogLayer5;
				}
				
				public override LogLayerBase createNested()
				{
					return new LogLayer5();
				}
			}

			/// <summary>
			/// Depth five; children are LogLayer6.
			/// </summary>
			[System.Serializable()]
			public class LogLayer5 :  LogLayerBase
			{
				[ShowInInspector, UnityEngine.SerializeField]
				protected List<LogLayer6> goals;
				
				public LogLayer5() : base()
				{
				}
				
				public LogLayer5(JsonObject obj, QuestGenericDataType type) : base(obj, type)
				{
					if(obj.containsKey(GOALS_KEY))
					{
						JsonArray logArray= obj.getJsonArray(GOALS_KEY);
						
						goals= new List<LogLayer6>();
						for (int i = 0; i < logArray.size(); i++)
						{
							goals.Add(new LogLayer6(logArray.getJsonObject(i), type));
						}
					}
				}


				public LogLayer5(LogLayer5 source)  : base(source)
				{
					if(source.goals!= null)
					{
						goals= new List<LogLayer6>();
						foreach(LogLayer6 l6 in source.goals)
							goals.Add(new LogLayer6(l6));
					}
				}

				public override bool HasGoals
				{
					get { return goals!= null; }
				}
				
				public override int Count
				{
					get { return goals!= null? goals.Count : 0; }
				}
				
				public override LogLayerBase get(int index)
				{
					if(goals== null)
						goals= new List<LogLayer6>();

					if(index == Count)
						goals.Add(this.createNested() as LogLayer6);

					return goals[index];
				}

				public override void set(int index, LogLayerBase value)
				{
					goals[index]= value as LogLayer6;
				}
				
				public override LogLayerBase createNested()
				{
					return new LogLayer6();
				}
			}

			/// <summary>
			/// Deepest level. It never has children: get and createNested return null, set does
			/// nothing, and saved child data at this depth is neither read nor written.
			/// </summary>
			[System.Serializable()]
			public class LogLayer6 :  LogLayerBase
			{
				public LogLayer6() : base()
				{
				}
				
				public LogLayer6(JsonObject obj, QuestGenericDataType type) : base(obj, type)
				{
				}

				public LogLayer6(LogLayer6 source) :base(source)
				{
				}
				
				public override bool HasGoals
				{
					get { return false; }
				}
				
				public override int Count
				{
					get { return 0; }
				}
				
				public override LogLayerBase get(int index)
				{
					return null;
				}

				public override void set(int index, LogLayerBase value)
				{
				}
				
				public override LogLayerBase createNested()
				{
					return null;
				}
			}

		}
	}
