/*
 * Builds goal trees from six chained types: each level's goals list holds the next level's type,
 * and QuestGoal6 has no children, so a tree is at most six levels deep. Levels one to five
 * implement QuestGoalBase's child accessors the same way over their own typed list. Their JSON
 * constructors read a "goals" array only for non-event goals, parsing each element with the next
 * level's constructor, which recurses down. Because get(Count) appends a fresh child, code can
 * index one past the end to add a goal; higher indexes throw.
 */
using System;
using System.Collections.Generic;
using Game.Shared;
using javax.json;
using UnityEngine;
using OdinExtensions;
using Sirenix.OdinInspector;

namespace Game.Shared {
  [Serializable]
  public class QuestGoal1 : QuestGoalBase {
    /// <summary>
    /// Starts empty and non-null, so HasGoals is true even for an event goal until
    /// OnBeforeSerialize nulls the list. Field initializers run before the base constructor, so an
    /// event goal read from JSON keeps this empty list too.
    /// </summary>
    [SerializeField]
    [ShowInInspector]
    [PropertyOrder(3)]
    [Expandable]
    [ShowIf("isGoalList", true)]
    public List<QuestGoal2> goals = new List<QuestGoal2>();

    public QuestGoal1() {

    }

    /// <summary>
    /// Elements are read in array order, so child order, and with it FillDescription's placeholder
    /// order, follows the JSON.
    /// </summary>
    public QuestGoal1(JsonObject obj)
      : base(obj) {
      if (!isEvent()) {
        JsonArray jsonGoals = obj.getJsonArray(GOALS_KEY);

        goals = new List<QuestGoal2>();
        int index = 0;

        while (index < jsonGoals.size()) {
          QuestGoal2 goal = new QuestGoal2(jsonGoals.getJsonObject(index));
          goals.Add(goal);
          index += 1;
        }
      }
    }

    /// <summary>
    /// True whenever the list exists, even with no children; only set(null) makes it false.
    /// </summary>
    public override bool HasGoals {
      get {
        return goals != null;
      }
    }

    public override int Count {
      get {
        return goals == null ? 0 : goals.Count;
      }
    }

    /// <summary>
    /// Recreates a null list. For index == Count it appends a new default QuestGoal2 and returns
    /// it; with two children, get(2) adds a third. Any higher index throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public override QuestGoalBase get(int index) {
      if (goals == null) {
        goals = new List<QuestGoal2>();
      }

      if (index == Count) {
        goals.Add(new QuestGoal2());
      }

      return goals[index];
    }

    /// <summary>
    /// Throws InvalidCastException unless value is a QuestGoal2, and needs an index below Count.
    /// </summary>
    public override void set(int index, QuestGoalBase value) {
      QuestGoalBase.Set(goals, index, value);
    }

    /// <summary>
    /// Null clears the list, which OnBeforeSerialize relies on for event goals. Any other list is
    /// copied into a new List&lt;QuestGoal2&gt;.
    /// </summary>
    public override void set(List<QuestGoalBase> value) {
      goals = QuestGoalBase.Set<QuestGoal2>(value);
    }
  }

  /// <summary>
  /// Same pattern as QuestGoal1, one level down, holding QuestGoal3 children.
  /// </summary>
  [Serializable]
  public class QuestGoal2 : QuestGoalBase {
    [SerializeField]
    [ShowInInspector]
    [PropertyOrder(3)]
    [Expandable]
    [ShowIf("isGoalList", true)]
    public List<QuestGoal3> goals = new List<QuestGoal3>();

    public QuestGoal2() {
    }

    public QuestGoal2(JsonObject obj)
      : base(obj) {
      if (!isEvent()) {
        JsonArray jsonGoals = obj.getJsonArray(GOALS_KEY);

        goals = new List<QuestGoal3>();
        int index = 0;

        while (index < jsonGoals.size()) {
          QuestGoal3 goal = new QuestGoal3(jsonGoals.getJsonObject(index));
          goals.Add(goal);
          index += 1;
        }
      }
    }

    public override bool HasGoals {
      get {
        return goals != null;
      }
    }

    public override int Count {
      get {
        return goals == null ? 0 : goals.Count;
      }
    }

    public override QuestGoalBase get(int index) {
      if (goals == null) {
        goals = new List<QuestGoal3>();
      }

      if (index == Count) {
        goals.Add(new QuestGoal3());
      }

      return goals[index];
    }

    public override void set(int index, QuestGoalBase value) {
      QuestGoalBase.Set(goals, index, value);
    }

    public override void set(List<QuestGoalBase> value) {
      goals = QuestGoalBase.Set<QuestGoal3>(value);
    }
  }

  /// <summary>
  /// Same pattern as QuestGoal1, holding QuestGoal4 children.
  /// </summary>
  [Serializable]
  public class QuestGoal3 : QuestGoalBase {
    [SerializeField]
    [ShowInInspector]
    [PropertyOrder(3)]
    [Expandable]
    [ShowIf("isGoalList", true)]
    public List<QuestGoal4> goals = new List<QuestGoal4>();

    public QuestGoal3() {
    }

    public QuestGoal3(JsonObject obj)
      : base(obj) {
      if (!isEvent()) {
        JsonArray jsonGoals = obj.getJsonArray(GOALS_KEY);

        goals = new List<QuestGoal4>();
        int index = 0;

        while (index < jsonGoals.size()) {
          QuestGoal4 goal = new QuestGoal4(jsonGoals.getJsonObject(index));
          goals.Add(goal);
          index += 1;
        }
      }
    }

    public override bool HasGoals {
      get {
        return goals != null;
      }
    }

    public override int Count {
      get {
        return goals == null ? 0 : goals.Count;
      }
    }

    public override QuestGoalBase get(int index) {
      if (goals == null) {
        goals = new List<QuestGoal4>();
      }

      if (index == Count) {
        goals.Add(new QuestGoal4());
      }

      return goals[index];
    }

    public override void set(int index, QuestGoalBase value) {
      QuestGoalBase.Set(goals, index, value);
    }

    public override void set(List<QuestGoalBase> value) {
      goals = QuestGoalBase.Set<QuestGoal4>(value);
    }
  }

  /// <summary>
  /// Same pattern as QuestGoal1, holding QuestGoal5 children.
  /// </summary>
  [Serializable]
  public class QuestGoal4 : QuestGoalBase {
    [SerializeField]
    [ShowInInspector]
    [PropertyOrder(3)]
    [Expandable]
    [ShowIf("isGoalList", true)]
    public List<QuestGoal5> goals = new List<QuestGoal5>();

    public QuestGoal4() {
    }

    public QuestGoal4(JsonObject obj)
      : base(obj) {
      if (!isEvent()) {
        JsonArray jsonGoals = obj.getJsonArray(GOALS_KEY);

        goals = new List<QuestGoal5>();
        int index = 0;

        while (index < jsonGoals.size()) {
          QuestGoal5 goal = new QuestGoal5(jsonGoals.getJsonObject(index));
          goals.Add(goal);
          index += 1;
        }
      }
    }

    public override bool HasGoals {
      get {
        return goals != null;
      }
    }

    public override int Count {
      get {
        return goals == null ? 0 : goals.Count;
      }
    }

    public override QuestGoalBase get(int index) {
      if (goals == null) {
        goals = new List<QuestGoal5>();
      }

      if (index == Count) {
        goals.Add(new QuestGoal5());
      }

      return goals[index];
    }

    public override void set(int index, QuestGoalBase value) {
      QuestGoalBase.Set(goals, index, value);
    }

    public override void set(List<QuestGoalBase> value) {
      goals = QuestGoalBase.Set<QuestGoal5>(value);
    }
  }

  /// <summary>
  /// Last level with children: it holds QuestGoal6 leaves.
  /// </summary>
  [Serializable]
  public class QuestGoal5 : QuestGoalBase {
    [SerializeField]
    [ShowInInspector]
    [PropertyOrder(3)]
    [Expandable]
    [ShowIf("isGoalList", true)]
    public List<QuestGoal6> goals = new List<QuestGoal6>();

    public QuestGoal5() {
    }

    public QuestGoal5(JsonObject obj)
      : base(obj) {
      if (!isEvent()) {
        JsonArray jsonGoals = obj.getJsonArray(GOALS_KEY);

        goals = new List<QuestGoal6>();
        int index = 0;

        while (index < jsonGoals.size()) {
          QuestGoal6 goal = new QuestGoal6(jsonGoals.getJsonObject(index));
          goals.Add(goal);
          index += 1;
        }
      }
    }

    public override bool HasGoals {
      get {
        return goals != null;
      }
    }

    public override int Count {
      get {
        return goals == null ? 0 : goals.Count;
      }
    }

    public override QuestGoalBase get(int index) {
      if (goals == null) {
        goals = new List<QuestGoal6>();
      }

      if (index == Count) {
        goals.Add(new QuestGoal6());
      }

      return goals[index];
    }

    public override void set(int index, QuestGoalBase value) {
      QuestGoalBase.Set(goals, index, value);
    }

    public override void set(List<QuestGoalBase> value) {
      goals = QuestGoalBase.Set<QuestGoal6>(value);
    }
  }

  /// <summary>
  /// Leaf level with no child list, so toJson, FillDescription, CollectEvents and hasObjectGoal all
  /// stop here.
  /// </summary>
  [Serializable]
  public class QuestGoal6 : QuestGoalBase {
    public QuestGoal6() {
    }

    /// <summary>
    /// Ignores any "goals" array in the JSON, so children nested below this depth are dropped when
    /// a tree is read.
    /// </summary>
    public QuestGoal6(JsonObject obj)
      : base(obj) {
    }

    /// <summary>
    /// False even for composite goal types, so a composite at this depth always has no children.
    /// </summary>
    public override bool HasGoals {
      get {
        return false;
      }
    }

    public override int Count {
      get {
        return 0;
      }
    }

    /// <summary>
    /// Returns null for every index instead of growing a list.
    /// </summary>
    public override QuestGoalBase get(int index) {
      return null;
    }

    /// <summary>
    /// Ignored, so OnBeforeSerialize's set(null) has no effect here.
    /// </summary>
    public override void set(int index, QuestGoalBase value) {
    }

    public override void set(List<QuestGoalBase> value) {
    }
  }
}
