/*
 * Defines a quest goal node: either a single event test (an event name, a comparison operator and
 * a number) or a composite holding child goals, whose goalType names how they combine. A counter
 * says how many occurrences or distinct items the goal needs. The fixed-depth subclasses supply
 * HasGoals, Count, get and set, and every recursive walk here (toJson, hasObjectGoal,
 * FillDescription, CollectEvents) goes through them. The JSON constructor and toJson share the
 * same keys, and Unity's OnBeforeSerialize clears fields that do not fit the chosen goal type.
 * Event values are typed through QuestEventDefinition.Info: the stored long is either the number
 * itself or a static-data ID that BoundData resolves through GameServerState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Shared;
using javax.json;
using UnityEngine;
using Localization;
using Object = UnityEngine.Object;
using OdinExtensions;
using Sirenix.OdinInspector;
using System.Text.RegularExpressions;

namespace Game.Shared {
  internal class DescriptorAttribute : Attribute {
    public DescriptorAttribute(string name) {
      Name = name;
    }

    public string Name { get; private set; }
  }

  [Serializable]
  public abstract class QuestGoalBase : ISerializationCallbackReceiver {
    /// <summary>
    /// These keys are shared by this class's constructor, toJson and the subclass constructors.
    /// Renaming one stops JSON written with the old key from being read.
    /// </summary>
    protected const string GOALTYPE_KEY = "goalType";
    protected const string DESCRIPTION_KEY = "description";
    protected const string COUNT_KEY = "count";
    protected const string UNIQUE_KEY = "unique";
    protected const string COLLECT_KEY = "collect";
    protected const string EVENT_KEY = "event";
    protected const string OPERATOR_KEY = "op";
    protected const string VALUE_KEY = "value";
    protected const string GOALS_KEY = "goals";

    public enum EventType {
      NoneType,
      IntType,
      DataType
    }

    /// <summary>
    /// Stored in JSON as its integer value, so reordering members changes what stored goals mean.
    /// Goal and Single have the same value as Event, so isEvent is true for them too.
    /// </summary>
    public enum GoalType {
      Event,
      CompleteAll,
      CompleteAny,
      BooleanAND,
      BooleanOR,

      // Names the quest screens use for a single event goal.
      Goal = Event,
      Single = Event
    }

    public enum OperatorType {
      [Descriptor("Any")]
      OpAny,

      [Descriptor("==")]
      OpEqual,

      [Descriptor("!=")]
      OpNotEqual,

      [Descriptor("<")]
      OpLess,

      [Descriptor("<=")]
      OpLessEqual,

      OpGreater,

      [Descriptor(">=")]
      OpGreaterEqual
    }

    public enum CounterType {
      Count,
      Unique,
      Collect
    }

    [Serializable]
    public class Counter {
      [ShowInInspector]
      public CounterType type;

      [ShowInInspector]
      public long count;

      public Counter() {
      }

      public override string ToString() {
        // Counts of 0 and 1 both show as single, whatever the type; a Unique counter of 3 shows
        // "Count - Unique: 3".
        if (count >= 0 && count <= 1) {
          return "Count - Single";
        } else {
          return string.Format("Count - {0}: {1}", type, count);
        }
      }
    }

    [ShowInInspector]
    [PropertyOrder(-10)]
    [EnumToggleButtons]
    public GoalType goalType;

    [ShowInInspector]
    [PropertyOrder(-9)]
    [QUANEROKey(typeof(string))]
    public string description;

    [ShowInInspector]
    [PropertyOrder(2)]
    [ShowIf("isEvent", true)]
    [ValueDropdown("GetEventNames")]
    public QuestEventName eventName;

    [ShowInInspector]
    [PropertyOrder(3)]
    [ShowIf("isEvent", true)]
    public OperatorType eventOperator;

    [ShowIf("isIntType", true)]
    [ShowInInspector]
    [PropertyOrder(4)]
    [LabelText("Value")]
    public long value;

    [ShowInInspector]
    [PropertyOrder(2)]
    [Expandable]
    [HideLabel]
    public Counter count = new Counter { type = CounterType.Count, count = 1 };

    public abstract bool HasGoals {
      get;
    }

    public abstract int Count {
      get;
    }

    public abstract QuestGoalBase get(int index);

    /// <summary>
    /// Same as get, in indexer form.
    /// </summary>
    public QuestGoalBase this[int index] {
      get { return get(index); }
    }

    public abstract void set(int index, QuestGoalBase value);

    public abstract void set(List<QuestGoalBase> value);

    public QuestGoalBase() {

    }

    /// <summary>
    /// goalType must be read first, because isEvent depends on it. "count" is required; "unique"
    /// wins when both flags are present, and when neither is present the type stays at Count. value
    /// is stored as a decimal string, so long.Parse throws on non-numeric text. Child goals are
    /// read afterwards by the subclass constructors.
    /// </summary>
    public QuestGoalBase(JsonObject obj) {
      goalType = (GoalType)obj.getInt(GOALTYPE_KEY);

      if (obj.containsKey(DESCRIPTION_KEY)) {
        description = obj.getString(DESCRIPTION_KEY);
      }

      count = new Counter();
      count.count = obj.getInt(COUNT_KEY);
      if (obj.containsKey(UNIQUE_KEY)) {
        count.type = CounterType.Unique;
      } else if (obj.containsKey(COLLECT_KEY)) {
        count.type = CounterType.Collect;
      }

      if (isEvent()) {
        eventName = (QuestEventName)obj.getInt(EVENT_KEY);
        eventOperator = (OperatorType)obj.getInt(OPERATOR_KEY);
        value = long.Parse(obj.getString(VALUE_KEY));
      }
    }

    /// <summary>
    /// Mirrors the constructor: value is written as a string. A goal writes either its event fields
    /// or its children, never both, so an event goal's leftover child list is not written. Children
    /// are written in list order through recursive toJson calls.
    /// </summary>
    public JsonObject toJson() {
      JsonObjectBuilder builder = GameServerStateBase.getJsonFactory().createObjectBuilder();

      builder.add(GOALTYPE_KEY, (int)goalType);

      if (description != null) {
        builder.add(DESCRIPTION_KEY, description);
      }

      builder.add(COUNT_KEY, count.count);

      if (count.type == CounterType.Unique) {
        builder.add(UNIQUE_KEY, true);
      } else if (count.type == CounterType.Collect) {
        builder.add(COLLECT_KEY, true);
      }

      if (isEvent()) {
        builder.add(EVENT_KEY, (int)eventName);
        builder.add(OPERATOR_KEY, (int)eventOperator);
        builder.add(VALUE_KEY, value.ToString());
      } else if (HasGoals) {
        JsonArrayBuilder arrayBuilder = GameServerStateBase.getJsonFactory().createArrayBuilder();
        for (int index = 0; index < Count; index++) {
          QuestGoalBase goal = get(index);

          arrayBuilder.add(goal.toJson());
        }
        builder.add(GOALS_KEY, arrayBuilder.build());
      }
      return builder.build();
    }

    /// <summary>
    /// The cast throws InvalidCastException when value is not the list's element type.
    /// </summary>
    protected static void Set<T>(List<T> list, int index, QuestGoalBase value) where T : QuestGoalBase {
      T t = (T)value;
      list[index] = t;
    }

    /// <summary>
    /// Null passes through so that set(null) can clear a subclass's list.
    /// </summary>
    protected static List<T> Set<T>(List<QuestGoalBase> value) where T : QuestGoalBase {
      if (value == null) {
        return null;
      }

      List<T> castedList = new List<T>();

      for (int i = 0; i < value.Count; i++) {
        T t = (T)value[i];
        castedList.Add(t);
      }

      return castedList;
    }

    /// <summary>
    /// Matches this goal only for DataType events whose resolved object is o. It then searches the
    /// children depth first and stops at the first hit.
    /// </summary>
    public bool hasObjectGoal(Object o) {
      bool found = false;
      if (Type == EventType.DataType && BoundData == o) {
        found = true;
      }
      for (int i = 0; !found && i < Count; i++) {
        found |= get(i).hasObjectGoal(o);
      }
      return found;
    }

    [ShowInInspector]
    [HideLabel]
    [PropertyOrder(-8)]
    public string Description {
      // Treats description as a localization key and falls back to the raw text when the lookup
      // comes back empty, then fills placeholders from this goal and its descendants.
      get {
        string textDescription = this.description;
        if (string.IsNullOrEmpty(textDescription)) {
          return string.Empty;
        }

        textDescription = textDescription.Localize_Get();
        if (string.IsNullOrEmpty(textDescription)) {
          textDescription = description;
        }

        return string.IsNullOrEmpty(textDescription) ? string.Empty : FillDescription(textDescription, this);
      }
    }

    private static string ReplaceFirst(string str, string pattern, string replacement) {
      Regex regex = new Regex(pattern);
      return regex.Replace(str, replacement, 1);
    }

    private static string ReplaceAll(string str, string pattern, string replacement) {
      Regex regex = new Regex(pattern);
      return regex.Replace(str, replacement);
    }

    /// <summary>
    /// With a non-zero counter, a Collect goal whose Value is ICountable takes {count} from the
    /// object and {total} from the counter; a counter of 5 and getCount 2 turn "{count}/{total}"
    /// into "2/5". Other goals put the counter in {count}. N0 formats 1234 as "1,234" under an
    /// en-US culture. Event goals return before the child loop; composites pass the text through
    /// each child in turn.
    /// </summary>
    private static string FillDescription(string description, QuestGoalBase goalsObject) {
      if (goalsObject.count.count != 0) {
        if (goalsObject.count.type == CounterType.Collect && goalsObject.Value is ICountable) {
          description = ReplaceAll(description, @"\{count\}", ((ICountable)goalsObject.Value).getCount().ToString("N0"));
          description = ReplaceAll(description, @"\{total\}", goalsObject.count.count.ToString("N0"));
        } else {
          description = ReplaceAll(description, @"\{count\}", goalsObject.count.count.ToString("N0"));
        }
      }

      if (goalsObject.isEvent()) {
        if (goalsObject.eventName != QuestEventName.INVALID && goalsObject.Value != null) {
          if (goalsObject.Value is DatabaseIDHolder) {
            // Only the first {EVENT_NAME} is replaced, so two children on the same event fill two
            // placeholders in child order. A DatabaseIDHolder becomes its ID in braces;
            // {MONSTER_HATCH} with ID 42 gives "{42}".
            return ReplaceFirst(description, @"\{" + goalsObject.eventName + @"\}", "{" + ((DatabaseIDHolder)goalsObject.Value).getDatabaseID() + "}");
          } else {
            return ReplaceFirst(description, @"\{" + goalsObject.eventName + @"\}", goalsObject.Value.ToString());
          }
        } else {
          return description;
        }
      }

      if (goalsObject.HasGoals) {
        for (int i = 0; i < goalsObject.Count; i++) {
          QuestGoalBase childGoals = goalsObject.get(i);
          description = FillDescription(description, childGoals);
        }
      }

      return description;
    }

    private bool hasDescription() {
      return !string.IsNullOrEmpty(description);
    }

    /// <summary>
    /// Never below 1: a missing counter, or a count of 0 or 1, reads as 1. The setter creates a
    /// Count counter when none exists.
    /// </summary>
    public long quantity {
      get {
        return count != null && count.count > 1 ? count.count : 1L;
      }
      set {
        if (count == null) {
          count = new Counter();
          count.type = CounterType.Count;
        }

        count.count = value;
      }
    }

    /// <summary>
    /// Null for composite goals and for names missing from Info.
    /// </summary>
    private QuestEventDefinition EventDefinition {
      get {
        return isEvent() && QuestEventDefinition.Info.ContainsKey(eventName) ? QuestEventDefinition.Info[eventName] : null;
      }
    }

    /// <summary>
    /// Unlike EventDefinition, this ignores goalType, so a composite is typed by its eventName.
    /// OnBeforeSerialize sets that name to INVALID, whose null bound type gives NoneType.
    /// </summary>
    public EventType Type {
      get {
        return QuestEventDefinition.Info.ContainsKey(eventName)
          ? QuestEventDefinition.Info[eventName].boundType == null
            ? EventType.NoneType
            : QuestEventDefinition.Info[eventName].boundType == typeof(long) ? EventType.IntType : EventType.DataType
        : EventType.NoneType;
      }
    }

    [ShowInInspector]
    [PropertyOrder(4)]
    [ShowIf("isDataType", true)]
    [LabelText("Value")]
    [ValueDropdown("GetBoundInstances")]
    public UnityEngine.Object BoundData {
      // Casts value to an int ID and resolves it through the static-data lookup for the bound
      // type; other bound types give null. The setter stores only a DatabaseIDHolder's ID and
      // ignores any other object.
      get {
        if (EventDefinition.boundType == typeof(QuestStatic)) {
          return GameServerState.Instance.getStaticData().quest((int)value);
        } else if (EventDefinition.boundType == typeof(WorldEntityStatic) || EventDefinition.boundType == typeof(MonsterStatic) || 
            EventDefinition.boundType == typeof(StructureStatic) || EventDefinition.boundType == typeof(EntityStatic)) {
          return GameServerState.Instance.getStaticData().getItemByID((int)value);
        } else if (EventDefinition.boundType == typeof(RecipeStatic)) {
          return GameServerState.Instance.getStaticData().recipe((int)value);
        } else if (EventDefinition.boundType == typeof(IslandStatic)) {
          return GameServerState.Instance.getStaticData().island((int)value);
        } else {
          return null;
        }
      }
      set {
        if (value is DatabaseIDHolder) {
          this.value = ((DatabaseIDHolder)value).getDatabaseID();
        }
      }
    }

    /// <summary>
    /// Gives the number boxed as a long for IntType, the resolved object for DataType, and null
    /// otherwise; FillDescription formats whichever comes back.
    /// </summary>
    public object Value {
      get {
        switch (Type) {
          case EventType.IntType:
            return value;
          case EventType.DataType:
            return BoundData == null ? null : (object)BoundData;
          default:
            return null;
        }
      }
    }

    /// <summary>
    /// Adds each valid event name from this goal or its descendants once, in depth-first order,
    /// skipping names the caller's list already holds.
    /// </summary>
    public void CollectEvents(List<QuestEventName> events) {
      if (isEvent() && eventName != QuestEventName.INVALID) {
        if (!events.Contains(eventName)) {
          events.Add(eventName);
        }
      } else if (!isEvent() && HasGoals) {
        for (int i = 0; i < Count; i++) {
          QuestGoalBase goal = get(i);
          goal.CollectEvents(events);
        }
      }
    }

    /// <summary>
    /// Event goals drop their child list, so HasGoals becomes false, and an event with no name gets
    /// value 0. Composites lose their event name and value.
    /// </summary>
    public void OnBeforeSerialize() {
      // clean values after switching goal type.
      switch (goalType) {
        case GoalType.Event:
          set((List<QuestGoalBase>)null);
          if (eventName == QuestEventName.INVALID) {
            value = 0;
          }
          break;
        case GoalType.CompleteAll:
        case GoalType.CompleteAny:
        case GoalType.BooleanAND:
        case GoalType.BooleanOR:
          eventName = QuestEventName.INVALID;
          value = 0;
          break;
      }
    }

    public void OnAfterDeserialize() {
    }

    /// <summary>
    /// Also true for the Goal and Single aliases.
    /// </summary>
    public bool isEvent() {
      return goalType == GoalType.Event;
    }
  }
}
