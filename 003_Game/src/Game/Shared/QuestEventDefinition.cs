/*
 * Maps each quest event name to the kind of value a goal on that event carries: no value (null), a
 * plain number (typeof(long)), or a static-data type whose database ID the goal's number holds.
 * QuestGoalBase reads the shared Info table to classify a goal as NoneType, IntType or DataType,
 * and to pick the static-data lookup that turns its stored number back into an object. Several
 * names share a type; for example, STRUCTURE_BUY and STRUCTURE_OWNED both hold a StructureStatic
 * ID. Info is public, static and not read-only, so a change to it at runtime changes how every
 * goal is read. Being a SortedDictionary, it enumerates in the enum's numeric order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shared {
  /// <summary>
  /// Each QuestEventName maps to a bound DB Object type (BoundType) that specifies the
  /// type of values we expect from the Unity object/prefab.
  /// </summary>
  public class QuestEventDefinition {
    /// <summary>
    /// QuestGoalBase.Type reads null as NoneType, typeof(long) as IntType and any other type as
    /// DataType. BoundData turns a stored ID back into an object only for QuestStatic,
    /// WorldEntityStatic, MonsterStatic, StructureStatic, EntityStatic, RecipeStatic and
    /// IslandStatic. DataType entries bound to other types, such as MonsterGene, DecorationStatic
    /// or SpinnerBoardStatic, resolve to null there.
    /// </summary>
    public Type boundType;

    /// <summary>
    /// Accepts null, which the table uses for events that carry no value, such as TUTORIAL_COMPLETE
    /// or VISIT_ISLAND.
    /// </summary>
    public QuestEventDefinition(Type type) {
      boundType = type;
    }

    /// <summary>
    /// Dictionary mapping QuestEventName to QuestEventDefinition. Effectively, we expect each
    /// QuestEventName to have a bound type, or no bound type.
    /// </summary>
    public static SortedDictionary<QuestEventName, QuestEventDefinition> Info = new SortedDictionary<QuestEventName, QuestEventDefinition>() {
      {QuestEventName.INVALID,                new QuestEventDefinition(null)},
      {QuestEventName.MONSTER_STATIC,         new QuestEventDefinition(typeof(MonsterStatic))},
      {QuestEventName.STRUCTURE_STATIC,       new QuestEventDefinition(typeof(StructureStatic))},
      {QuestEventName.WORLDENTITY_STATIC,     new QuestEventDefinition(typeof(WorldEntityStatic))},
      {QuestEventName.ISLAND_STATIC,          new QuestEventDefinition(typeof(IslandStatic))},
      {QuestEventName.QUEST_STATIC,           new QuestEventDefinition(typeof(QuestStatic))},
      {QuestEventName.RECIPE_STATIC,          new QuestEventDefinition(typeof(RecipeStatic))},
      {QuestEventName.CRAFT_ITEM,             new QuestEventDefinition(typeof(EntityStatic))},
      {QuestEventName.STRUCTURE_BUY,          new QuestEventDefinition(typeof(StructureStatic))},
      {QuestEventName.MONSTER_HATCH,          new QuestEventDefinition(typeof(MonsterStatic))},
      {QuestEventName.BOAT_FEED,              new QuestEventDefinition(typeof(EntityStatic))},
      {QuestEventName.MONSTER_FEED_QUEST,     new QuestEventDefinition(typeof(EntityStatic))},
      {QuestEventName.MONSTER_FEED_ORDER,     new QuestEventDefinition(typeof(EntityStatic))},
      {QuestEventName.COUNT,                  new QuestEventDefinition(typeof(long))},
      {QuestEventName.MONSTER_LEVEL,          new QuestEventDefinition(typeof(long))},
      {QuestEventName.PLAYER_LEVEL,           new QuestEventDefinition(typeof(long))},
      {QuestEventName.ORDER_PART,             new QuestEventDefinition(typeof(long))},
      {QuestEventName.OBSTACLE_REMOVE,        new QuestEventDefinition(typeof(EntityStatic))},
      {QuestEventName.TUTORIAL_COMPLETE,      new QuestEventDefinition(null)},
      {QuestEventName.FIND_HIDDEN_ITEM,       new QuestEventDefinition(typeof(EntityStatic))},
      {QuestEventName.MONSTER_ENTER_CAVE,     new QuestEventDefinition(typeof(MonsterStatic))},
      {QuestEventName.CAVE_COLLECT_ITEM,      new QuestEventDefinition(typeof(MonsterStatic))},
      {QuestEventName.STRUCTURE_LEVEL,        new QuestEventDefinition(typeof(long))},
      {QuestEventName.TELEPORT_MONSTER_STATIC,new QuestEventDefinition(typeof(MonsterStatic))},
      {QuestEventName.TELEPORT_ISLAND_STATIC, new QuestEventDefinition(typeof(IslandStatic))},
      {QuestEventName.FRIEND_HELPED,          new QuestEventDefinition(null)},
      {QuestEventName.ENTITY_SELL,            new QuestEventDefinition(null)},
      {QuestEventName.MARKET_AD_CREATE,       new QuestEventDefinition(null)},
      {QuestEventName.MARKET_AD_SELL,         new QuestEventDefinition(typeof(EntityStatic))},
      {QuestEventName.BOAT_ORDER_COMPLETE,    new QuestEventDefinition(null)},
      {QuestEventName.VIEW_CREDITS,           new QuestEventDefinition(null)},
      {QuestEventName.MONSTER_RENAME,         new QuestEventDefinition(null)},
      {QuestEventName.USE_BULLETIN_BOARD,     new QuestEventDefinition(null)},
      {QuestEventName.VISIT_ISLAND,           new QuestEventDefinition(null)},
      {QuestEventName.VIEW_MODE,              new QuestEventDefinition(null)},
      {QuestEventName.IN_INVENTORY,           new QuestEventDefinition(typeof(EntityStatic))},
      {QuestEventName.HATCH_ELEMENT,          new QuestEventDefinition(typeof(MonsterGene))},
      {QuestEventName.DECORATION_STATIC,      new QuestEventDefinition(typeof(DecorationStatic))},
      {QuestEventName.ENTITY_BUY,             new QuestEventDefinition(null)},
      {QuestEventName.PLAYER_REACH_LEVEL,     new QuestEventDefinition(typeof(long))},
      {QuestEventName.ENTITY_REACH_LEVEL,     new QuestEventDefinition(typeof(long))},
      {QuestEventName.TELEPORT,               new QuestEventDefinition(null)},
      {QuestEventName.OBSTACLE_REMOVE_REWARD, new QuestEventDefinition(null)},
      {QuestEventName.STRUCTURE_BUY_DIAMONDS, new QuestEventDefinition(typeof(StructureStatic))},
      {QuestEventName.STRUCTURE_OWNED,        new QuestEventDefinition(typeof(StructureStatic))},
      {QuestEventName.STARCHART_ACQUIRED,     new QuestEventDefinition(typeof(SpinnerBoardStatic))},
      {QuestEventName.MONSTER_BONUS_ASSIGNED, new QuestEventDefinition(typeof(MonsterStatic))}
    };
  }
}
