/*
 * Holds the game's static definitions (items, monsters, structures, decorations, spinner boards,
 * recipes, islands, loot tables, genes, portraits, quests, achievements, offers, player and
 * daily-quest data), loaded from a JSON object and written back by toJson. Most entities are
 * indexed by database id in the shared items map, and many also sit in typed lists.
 * checkVersionAvailability propagates minVersion values across recipes, structures, loot tables,
 * monsters and quests through mutually recursive check/set methods. It then prunes everything
 * above the server's current static data version. The remaining public methods are lookups and
 * static list filters over these collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Shared
{
    public class GameStaticStateBase
    {
        public const string PLAYER_STATIC_KEY = "playerStatic";
        public const string RECIPES_KEY = "recipes";
        public const string ITEMS_KEY = "items";
        public const string STRUCTURES_KEY = "structures";
        public const string DECORATIONS_KEY = "decorations";
        public const string SPINNERBOARDS_KEY = "spinnerBoards";
        public const string MONSTERS_KEY = "monsters";
        public const string ISLANDS_KEY = "islands";
        public const string XPTABLES_KEY = "xpTables";
        public const string LOOT_TABLES_KEY = "loot_tables";
        public const string MONSTER_GENES_KEY = "monster_genes";
        public const string PORTRAITS_KEY = "portraits";
        public const string QUESTS_KEY = "quests";
        public const string ACHIEVEMENTS_KEY = "achievements";
        public const string OFFERS_KEY = "offers";

        public const string DAILY_QUESTS_KEY = "dailyQuests";

        /// <summary>
        /// Sentinel meaning "no candidate found": every min-version check compares against it
        /// before applying a result.
        /// </summary>
        private const int MAX_VER = int.MaxValue;
        private const int TESTING_OFFSET = 0;
        /// <summary>
        /// Built from PLAYER_STATIC_KEY in the JSON constructor; toJson dereferences it, so the
        /// protected constructor leaves it null until a subclass assigns it.
        /// </summary>
        protected PlayerStateStatic playerStaticState;
        protected DailyQuestStaticState dailyStaticState;
        /// <summary>
        /// Central registry keyed by database id. SortedDictionary enumerates in ascending id
        /// order, which fixes the order of toJson output and which structure getStructureForRecipe
        /// finds first.
        /// </summary>
        protected SortedDictionary<int, EntityStatic> items = new SortedDictionary<int, EntityStatic>();
        /// <summary>
        /// Recipes live here and are also registered in items by the constructor. Lookups by id
        /// scan this list, not the map.
        /// </summary>
        protected List<RecipeStatic> recipes = new List<RecipeStatic>();
        protected List<IslandStatic> islands = new List<IslandStatic>();
        protected List<QuestStatic> quests = new List<QuestStatic>();
        protected List<QuestStatic> achievements = new List<QuestStatic>();
        protected List<XPTable> xpTables = new List<XPTable>();
        protected List<LootTableStatic> lootTables = new List<LootTableStatic>();
        protected List<MonsterGene> monsterGenes = new List<MonsterGene>();
        protected List<PortraitStatic> portraits = new List<PortraitStatic>();
        protected List<SpinnerBoardStatic> spinnerBoards = new List<SpinnerBoardStatic>();
        /// <summary>
        /// Replaced wholesale by the constructor with the dictionary built from the offers array.
        /// </summary>
        protected SortedDictionary<int, Offer> offers = new SortedDictionary<int, Offer>();
        protected GameStaticStateBase()
        {
        }

        /// <summary>
        /// Reads every section of the static JSON in a fixed order. Apart from spinner boards,
        /// achievements, portraits and daily quests, each section is read without a presence check,
        /// so those keys must exist. Order matters for the items map: registerItem overwrites an
        /// existing id, so a later section wins on a duplicate id.
        /// </summary>
        public GameStaticStateBase(int dataFormat, javax.json.JsonObject json)
        {
            javax.json.JsonArray xpTablesJson = json.getJsonArray(XPTABLES_KEY);
            for (int i = 0; i < xpTablesJson.size(); i++)
            {
                xpTables.Add(XPTable.Create(dataFormat, xpTablesJson.getJsonObject(i)));
            }

            // Genes go both into their own list (used by gene and geneIndex) and into the items
            // map.
            javax.json.JsonArray monsterGenesJson = json.getJsonArray(MONSTER_GENES_KEY);
            for (int i = 0; i < monsterGenesJson.size(); i++)
            {
                MonsterGene gene = MonsterGene.Create(dataFormat, monsterGenesJson.getJsonObject(i));
                monsterGenes.Add(gene);
                registerItem(gene);
            }

            // Generic items use the loose registration, so an id already taken by a gene is kept
            // and the generic entry is dropped; later sections still overwrite with registerItem.
            javax.json.JsonArray itemsJson = json.getJsonArray(ITEMS_KEY);
            for (int i = 0; i < itemsJson.size(); i++)
            {
                registerItemLoose(EntityStaticBase.Create(dataFormat, itemsJson.getJsonObject(i)));
            }

            javax.json.JsonArray decorationJson = json.getJsonArray(DECORATIONS_KEY);
            for (int i = 0; i < decorationJson.size(); i++)
            {
                registerItem(DecorationStaticBase.Create(dataFormat, decorationJson.getJsonObject(i)));
            }

            // Spinner boards are optional; an absent key leaves the list empty.
            if (json.containsKey(SPINNERBOARDS_KEY))
            {
                javax.json.JsonArray sbjson = json.getJsonArray(SPINNERBOARDS_KEY);
                for (int i = 0; i < sbjson.size(); i++)
                {
                    SpinnerBoardStatic sb = SpinnerBoardStaticBase.Create(dataFormat, sbjson.getJsonObject(i));
                    registerItem(sb);
                    spinnerBoards.Add(sb);
                }
            }

            javax.json.JsonArray monstersJson = json.getJsonArray(MONSTERS_KEY);
            for (int i = 0; i < monstersJson.size(); i++)
            {
                registerItem(MonsterStaticBase.Create(dataFormat, monstersJson.getJsonObject(i)));
            }

            // Loot tables are indexed twice, in lootTables for the min-version passes and
            // lootTable(), and in items for id lookup.
            javax.json.JsonArray lootTablesJson = json.getJsonArray(LOOT_TABLES_KEY);
            for (int i = 0; i < lootTablesJson.size(); i++)
            {
                LootTableStatic table = LootTableStatic.Create(dataFormat, lootTablesJson.getJsonObject(i));
                lootTables.Add(table);
                registerItem(table);
            }

            // Each recipe is added to the recipe list and the items map, so a recipe reachable by
            // id also appears in itemsOfType(RECIPE).
            javax.json.JsonArray recipesJson = json.getJsonArray(RECIPES_KEY);
            for (int i = 0; i < recipesJson.size(); i++)
            {
                RecipeStatic recipe = RecipeStaticBase.Create(dataFormat, recipesJson.getJsonObject(i));
                recipes.Add(recipe);
                registerItem(recipe);
            }

            javax.json.JsonArray structuresJson = json.getJsonArray(STRUCTURES_KEY);
            for (int i = 0; i < structuresJson.size(); i++)
            {
                registerItem(StructureStaticBase.Create(dataFormat, structuresJson.getJsonObject(i)));
            }

            // Islands are kept only in their list and are not registered as items, so getItemByID
            // never returns an island.
            javax.json.JsonArray islandsJson = json.getJsonArray(ISLANDS_KEY);
            for (int i = 0; i < islandsJson.size(); i++)
            {
                islands.Add(IslandStaticBase.Create(dataFormat, islandsJson.getJsonObject(i)));
            }

            offers = Offer.jsonArrayToDict(dataFormat, json.getJsonArray(OFFERS_KEY));

            // Quests are created in one pass and linked in a second. initNext receives the
            // complete list, so a quest can refer to any other quest regardless of position. Index
            // i in the second pass matches index i in the first because quests started empty.
            javax.json.JsonArray questsJson = json.getJsonArray(QUESTS_KEY);
            for (int i = 0; i < questsJson.size(); i++)
            {
                quests.Add(QuestStatic.Create(dataFormat, questsJson.getJsonObject(i)));
            }

            for (int i = 0; i < questsJson.size(); i++)
            {
                quests[i].initNext(dataFormat, questsJson.getJsonObject(i), quests);
            }

            javax.json.JsonArray achievsJson = json.getJsonArray(ACHIEVEMENTS_KEY);
            // Achievements follow the same two-pass build but tolerate a missing array; without it
            // the list stays empty.
            if (achievsJson != null)
            {
                for (int i = 0; i < achievsJson.size(); i++)
                {
                    achievements.Add(QuestStatic.Create(dataFormat, achievsJson.getJsonObject(i)));
                }

                for (int i = 0; i < achievsJson.size(); i++)
                {
                    achievements[i].initNext(dataFormat, achievsJson.getJsonObject(i), achievements);
                }
            }
            javax.json.JsonArray portraitsJson = json.getJsonArray(PORTRAITS_KEY);
            if (portraitsJson != null)
            {
                for (int i = 0; i < portraitsJson.size(); i++)
                {
                    PortraitStatic port = PortraitStaticBase.Create(dataFormat, portraitsJson.getJsonObject(i));
                    portraits.Add(port);
                    registerItem(port);
                }
            }

            playerStaticState = new PlayerStateStatic(dataFormat, json.getJsonObject(PLAYER_STATIC_KEY));
            // Without a daily-quests section a default state is built from the format alone, so
            // dailyStaticState is never null after this constructor and toJson can always
            // serialise it.
            if (json.containsKey(DAILY_QUESTS_KEY))
            {
                dailyStaticState = new DailyQuestStaticState(dataFormat, json.getJsonObject(DAILY_QUESTS_KEY));
            }
            else
            {
                dailyStaticState = new DailyQuestStaticState(dataFormat);
            }
        }

        /// <summary>
        /// Applies a new minimum to a structure. Any recipe in its book with a lower minimum is
        /// re-checked, because a recipe can only be available where its structure is. Recipes
        /// rewarding or requiring the structure are then updated through setEntityMinVersion.
        /// </summary>
        private void setStructureMinVersion(StructureStatic struc, int minVersion)
        {
            struc.minVersion = minVersion;
            List<RecipeStaticDbRef> recipeRefs = struc.getRecipeBook().getRecipes();
            for (int i = 0; i < recipeRefs.Count; i++)
            {
                RecipeStatic recipe = recipeRefs[i].Object;
                if (recipe.minVersion < minVersion)
                    checkRecipeMinVersion(recipe);
            }
            setEntityMinVersion(struc, minVersion);
        }
        /// <summary>
        /// Raises a recipe's minimum, then re-checks each structure hosting the recipe whose
        /// minimum is still lower, and each reward and requirement whose minimum is lower. Every
        /// set path is reached only after a strict-increase test, so minimums only rise during
        /// propagation.
        /// </summary>
        private void setRecipeMinVersion(RecipeStatic recipe, int minVersion)
        {
            recipe.minVersion = minVersion;
            // Snapshot of the map values; the scan looks for structures whose recipe book contains
            // this recipe by database id.
            List<EntityStatic> unavailableItems = new List<EntityStatic>(items.Values);
            for (int i = 0; i < unavailableItems.Count; i++)
            {
                EntityStatic item = unavailableItems[i];
                if (item.getType() == EntityType.STRUCTURE)
                {
                    StructureStatic s = item as StructureStatic;
                    List<RecipeStaticDbRef> recipes = s.getRecipeBook().getRecipes();
                    for (int j = 0; j < recipes.Count; j++)
                    {
                        RecipeStatic r = recipes[j].Object;
                        if ((r.getDatabaseID() == recipe.getDatabaseID()) && (s.minVersion < minVersion))
                            checkStructureMinVersion(s);
                    }
                }
            }
            List<InventoryEntity> rewards = recipe.getRewards();
            for (int i = 0; i < rewards.Count; i++)
            {
                InventoryEntity reward = rewards[i];
                if (reward.getStaticData().minVersion < minVersion)
                    checkMinVersion(reward.getStaticData());
            }
            List<InventoryEntity> requirements = recipe.getRequirements();
            for (int i = 0; i < requirements.Count; i++)
            {
                InventoryEntity requirement = requirements[i];
                if (requirement.getStaticData().minVersion < minVersion)
                    checkMinVersion(requirement.getStaticData());
            }
            setEntityMinVersion(recipe, minVersion);
        }
        private void setMonsterMinVersion(MonsterStatic monster, int minVersion)
        {
            monster.minVersion = minVersion;
            setEntityMinVersion(monster, minVersion);
        }
        /// <summary>
        /// Raising a loot table's minimum re-checks each dropped entity whose minimum is lower.
        /// Null loot items and items with no entity are skipped.
        /// </summary>
        private void setLootTableMinVersion(LootTableStatic table, int minVersion)
        {
            table.minVersion = minVersion;
            List<LootItemStatic> lootItems = table.getLootItems();
            for (int i = 0; i < lootItems.Count; i++)
            {
                LootItemStatic item = lootItems[i];
                if ((item != null) && (item.getEntity() != null) && (item.getEntity().minVersion < minVersion))
                    checkMinVersion(item.getEntity());
            }
            setEntityMinVersion(table, minVersion);
        }

        /// <summary>
        /// Shared tail of every set method. It stores the value, then re-checks recipes that are
        /// still below the new minimum and list the item as a reward or requirement. It also
        /// re-checks every loot table that can drop the item; that step has no version test, and
        /// checkLootTableMinVersion decides whether anything changes.
        /// </summary>
        private void setEntityMinVersion(EntityStatic item, int minVersion)
        {
            item.minVersion = minVersion;
            for (int i = 0; i < recipes.Count; i++)
            {
                RecipeStatic r = recipes[i];
                if (r.minVersion < minVersion)
                {
                    List<InventoryEntity> rewards = r.getRewards();
                    for (int j = 0; j < rewards.Count; j++)
                    {
                        InventoryEntity reward = rewards[j];
                        if (reward.getDatabaseID() == item.getDatabaseID())
                            checkRecipeMinVersion(r);
                    }
                    List<InventoryEntity> requirements = r.getRequirements();
                    for (int j = 0; j < requirements.Count; j++)
                    {
                        InventoryEntity reqmt = requirements[j];
                        if (reqmt.getDatabaseID() == item.getDatabaseID())
                            checkRecipeMinVersion(r);
                    }
                }
            }
            for (int i = 0; i < lootTables.Count; i++)
            {
                LootTableStatic loot = lootTables[i];
                List<LootItemStatic> lootItems = loot.getLootItems();
                for (int j = 0; j < lootItems.Count; j++)
                {
                    EntityStatic e = lootItems[j].getEntity();
                    if ((e != null) && (e.getDatabaseID() == item.getDatabaseID()))
                        checkLootTableMinVersion(loot);
                }
            }
        }
        /// <summary>
        /// A structure's candidate minimum is the lowest minimum among its recipes. It is applied
        /// only when that is higher than the structure's current value. Example: recipes at 3 and 5
        /// give 3, so a structure at 1 is raised to 3, and a structure at 4 is left alone. An empty
        /// recipe book leaves MAX_VER and changes nothing.
        /// </summary>
        private void checkStructureMinVersion(StructureStatic struc)
        {
            int lowestMinVer = MAX_VER;
            List<RecipeStaticDbRef> recipeRefs = struc.getRecipeBook().getRecipes();
            for (int i = 0; i < recipeRefs.Count; i++)
            {
                RecipeStatic recipe = recipeRefs[i].Object;
                if (lowestMinVer > recipe.minVersion)
                    lowestMinVer = recipe.minVersion;
            }
            if ((lowestMinVer < MAX_VER) && (lowestMinVer > struc.minVersion))
                setStructureMinVersion(struc, lowestMinVer);
        }
        /// <summary>
        /// Three successive tests, each of which can raise the recipe. First, the lowest minimum
        /// among structures whose recipe books contain it. Then the highest reward minimum, then
        /// the highest requirement minimum. Example: host structures at 2 and 4 give 2; rewards at
        /// 0 and 6 then give 6; a recipe at 1 ends at 6, or higher if a requirement sits above 6.
        /// An earlier raise can make a later test a no-op.
        /// </summary>
        private void checkRecipeMinVersion(RecipeStatic recipe)
        {
            int lowestMinVer = MAX_VER;
            List<EntityStatic> unavailableItems = new List<EntityStatic>(items.Values);
            for (int i = 0; i < unavailableItems.Count; i++)
            {
                EntityStatic item = unavailableItems[i];
                if (item.getType() == EntityType.STRUCTURE)
                {
                    StructureStatic s = item as StructureStatic;
                    List<RecipeStaticDbRef> recipes = s.getRecipeBook().getRecipes();
                    for (int j = 0; j < recipes.Count; j++)
                    {
                        RecipeStatic r = recipes[j].Object;
                        if ((r.getDatabaseID() == recipe.getDatabaseID()) && (lowestMinVer > s.minVersion))
                            lowestMinVer = s.minVersion;
                    }
                }
            }
            if ((lowestMinVer < MAX_VER) && (lowestMinVer > recipe.minVersion))
            {
                setRecipeMinVersion(recipe, lowestMinVer);
            }

            // The reset to 0 turns the next two loops into maximum searches, unlike the minimum
            // search above that started from MAX_VER.
            lowestMinVer = 0;
            //these things have a minVersion of 0 in this context because they see back in the past
            //to the point where the recipe became unlocked.  The recipe unlocks forwards in time
            //at that minVersion.  So we just need to know how far INTO the FUTURE this recipe is
            //allowed to see, and that will be determined by the farthest into the future item or
            //quest is allowed to see.
            //Rewards:
            List<InventoryEntity> rewards = recipe.getRewards();
            for (int i = 0; i < rewards.Count; i++)
            {
                InventoryEntity reward = rewards[i];
                if (reward.getStaticData().minVersion > lowestMinVer)
                    lowestMinVer = reward.getStaticData().minVersion;
            }
            if ((lowestMinVer < MAX_VER) && (lowestMinVer > recipe.minVersion))
                setRecipeMinVersion(recipe, lowestMinVer);
            lowestMinVer = 0;
            //Requirements:
            List<InventoryEntity> requirements = recipe.getRequirements();
            for (int i = 0; i < requirements.Count; i++)
            {
                InventoryEntity requirement = requirements[i];
                if (requirement.getStaticData().minVersion > lowestMinVer)
                    lowestMinVer = requirement.getStaticData().minVersion;
            }
            if ((lowestMinVer < MAX_VER) && (lowestMinVer > recipe.minVersion))
                setRecipeMinVersion(recipe, lowestMinVer);
        }
        /// <summary>
        /// Each island whose monster map contains the monster's id gives a fixed candidate of 1.
        /// The monster is raised only if its current value is below that. Recipes rewarding the
        /// monster are then checked through checkEntityMinVersion either way.
        /// </summary>
        private void checkMonsterMinVersion(MonsterStatic monster)
        {
            int lowestMinVer = MAX_VER;
            for (int i = 0; i < islands.Count; i++)
            {
                IslandStatic island = islands[i];
                if (island.getMonsterMap().ContainsKey(monster.getDatabaseID()))
                {
                    int islandminver = 1;
                    if (islandminver < lowestMinVer)
                        lowestMinVer = islandminver;
                }
            }
            if ((lowestMinVer < MAX_VER) && (lowestMinVer > monster.minVersion))
                setMinVersion(monster, lowestMinVer);
            checkEntityMinVersion(monster);
        }

        /// <summary>
        /// The candidate is the lowest minimum among loot entries that have an entity. Example:
        /// entities at 3 and 1 give 1, so a table at 0 becomes 1. The final call then lets any
        /// recipe rewarding the table raise it further.
        /// </summary>
        private void checkLootTableMinVersion(LootTableStatic table)
        {
            int lowestMinVer = MAX_VER;
            List<LootItemStatic> lootItems = table.getLootItems();
            for (int j = 0; j < lootItems.Count; j++)
            {
                if (lootItems[j].getEntity() != null)
                {
                    int lootMinVer = lootItems[j].getEntity().minVersion;
                    if (lootMinVer < lowestMinVer)
                        lowestMinVer = lootMinVer;
                }
            }
            if ((lowestMinVer < MAX_VER) && (lowestMinVer > table.minVersion))
                setMinVersion(table, lowestMinVer);
            checkEntityMinVersion(table);
        }
        /// <summary>
        /// The candidate is the lowest minimum among recipes whose rewards include this item's id.
        /// Example: recipes at 2 and 5 reward it, so an item at 0 is raised to 2. The comparison is
        /// strictly greater, so an item already at or above the candidate is untouched.
        /// </summary>
        private void checkEntityMinVersion(EntityStatic item)
        {
            int lowestMinVer = MAX_VER;
            for (int i = 0; i < recipes.Count; i++)
            {
                RecipeStatic r = recipes[i];
                List<InventoryEntity> rewards = r.getRewards();
                for (int j = 0; j < rewards.Count; j++)
                {
                    InventoryEntity reward = rewards[j];
                    if (reward == null)
                    {
                        lowestMinVer = r.minVersion;
                    }
                    else if ((reward.getDatabaseID() == item.getDatabaseID()) && (r.minVersion < lowestMinVer))
                    {
                        lowestMinVer = r.minVersion;
                    }
                    else if (reward.getStaticData().getType() == EntityType.LOOT_TABLE)
                    {
                    }
                }
            }
            if ((lowestMinVer < MAX_VER) && (lowestMinVer > item.minVersion))
                setMinVersion(item, lowestMinVer);
        }
        /// <summary>
        /// Routes a raise to the type-specific setter by exact type tag. OBSTACLE, NURSERY and
        /// CASTLE are not tested here, so they take the generic path rather than the structure one.
        /// </summary>
        private void setMinVersion(EntityStatic item, int minVer)
        {
            if (item.getType() == EntityType.STRUCTURE)
            {
                setStructureMinVersion(item as StructureStatic, minVer);
            }
            else if (item.getType() == EntityType.RECIPE)
            {
                setRecipeMinVersion(item as RecipeStatic, minVer);
            }
            else if (item.getType() == EntityType.MONSTER)
            {
                setMonsterMinVersion(item as MonsterStatic, minVer);
            }
            else if (item.getType() == EntityType.LOOT_TABLE)
            {
                setLootTableMinVersion(item as LootTableStatic, minVer);
            }
            else
            {
                setEntityMinVersion(item, minVer);
            }
        }
        /// <summary>
        /// Type dispatch for the check methods, with the same exact-tag routing as setMinVersion.
        /// This is the entry point used for each entity in checkVersionAvailability and for rewards
        /// and requirements during propagation.
        /// </summary>
        private void checkMinVersion(EntityStatic item)
        {
            if (item.getType() == EntityType.STRUCTURE)
            {
                checkStructureMinVersion(item as StructureStatic);
            }
            else if (item.getType() == EntityType.RECIPE)
            {
                checkRecipeMinVersion(item as RecipeStatic);
            }
            else if (item.getType() == EntityType.MONSTER)
            {
                checkMonsterMinVersion(item as MonsterStatic);
            }
            else if (item.getType() == EntityType.LOOT_TABLE)
            {
                checkLootTableMinVersion(item as LootTableStatic);
            }
            else
            {
                checkEntityMinVersion(item);
            }
        }
        /// <summary>
        /// Quests are not part of entity propagation; their minimum is simply overwritten, so
        /// unlike entities it can go down.
        /// </summary>
        private void setMinVersion(QuestStatic quest, int minVersion)
        {
            quest.minVersion = minVersion;
        }
        /// <summary>
        /// A quest's minimum is the highest of its goal results and its rewards' minimums. Each
        /// reward entity is checked first, so its value is settled before it is read. Example:
        /// goals yield 1 and rewards sit at 4 and 2, so the quest gets 4. A quest with no goals or
        /// rewards gets 0.
        /// </summary>
        private void checkMinVersion(QuestStatic quest)
        {
            int lowestMinVer = 0;
            for (int i = 0; i < quest.goals.Count; i++)
            {
                int thisMinVer = checkMinVersion(quest, quest.goals.get(i));
                lowestMinVer = (lowestMinVer < thisMinVer) ? thisMinVer : lowestMinVer;
            }
            // The top-level goal container can itself be an event, so it is evaluated as a goal in
            // addition to its children.
            if (quest.goals.isEvent())
            {
                int thisMinVer = checkMinVersion(quest, (QuestGoalBase)quest.goals);
                lowestMinVer = (lowestMinVer < thisMinVer) ? thisMinVer : lowestMinVer;
            }
            for (int i = 0; i < quest.rewards.Count; i++)
            {
                checkMinVersion(quest.rewards[i].getStaticData());
                lowestMinVer = (lowestMinVer < quest.rewards[i].getStaticData().minVersion) ? quest.rewards[i].getStaticData().minVersion : lowestMinVer;
            }
            setMinVersion(quest, lowestMinVer);
        }
        /// <summary>
        /// Walks the goal tree depth-first. The value returned comes only from this goal: a
        /// DataType event whose value is an EntityStatic returns that entity's minimum after
        /// checking it, and any other goal returns the starting value.
        /// </summary>
        private int checkMinVersion(QuestStatic quest, QuestGoalBase questGoal)
        {
            int lowestMinVer = 1; //questGoal minimums start at version 1 so updates can be released.
            for (int i = 0; i < questGoal.Count; i++)
            {
                checkMinVersion(quest, questGoal.get(i));
            }
            if (questGoal.isEvent() && (questGoal.Type == QuestGoalBase.EventType.DataType))
            {
                EntityStatic thisEvent = questGoal.Value as EntityStatic;
                if (thisEvent != null)
                {
                    checkMinVersion(thisEvent);
                    lowestMinVer = thisEvent.minVersion;
                }
            }
            return lowestMinVer;
        }
        /// <summary>
        /// Order is required here. Every entity and quest minimum is settled first. Then items,
        /// recipes and islands above the server's static data version are removed. Island monster
        /// maps are pruned against the already-pruned items map. Structure recipe books and monster
        /// island data are pruned after the island list has shrunk, and quest WAIT flags are synced
        /// last.
        /// </summary>
        public void checkVersionAvailability()
        {
            List<EntityStatic> entities = new List<EntityStatic>(items.Values);
            for (int i = 0; i < entities.Count; i++)
            {
                EntityStatic item = entities[i];
                checkMinVersion(item);
            }
            foreach (QuestStatic q in quests)
            {
                checkMinVersion(q);
            }
            //Remove today's unavailability
            List<EntityStatic> list = new List<EntityStatic>(items.Values);
            List<int> unavailables = new List<int>();
            for (int i = 0; i < list.Count; i++)
            {
                EntityStatic es = list[i];
                if (es.minVersion > GameServerState.Instance.getStaticDataVersion())
                {
                    unavailables.Add(es.getDatabaseID());
                }
            }
            for (int i = 0; i < unavailables.Count; i++)
            {
                items.Remove(unavailables[i]);
            }

            List<RecipeStatic> rlist = new List<RecipeStatic>();
            for (int i = 0; i < recipes.Count; i++)
            {
                RecipeStatic es = recipes[i];
                if (es.minVersion > GameServerState.Instance.getStaticDataVersion())
                {
                    rlist.Add(es);
                }
            }
            for (int i = 0; i < rlist.Count; i++)
            {
                recipes.Remove(rlist[i]);
            }

            // Every island's monster maps are pruned, including islands about to be removed,
            // against the items map that has just lost its unavailable monsters.
            List<IslandStatic> islist = new List<IslandStatic>();
            for (int i = 0; i < islands.Count; i++)
            {
                IslandStatic es = islands[i];
                if (es.minVersion > GameServerState.Instance.getStaticDataVersion())
                {
                    islist.Add(es);
                }
                List<int> monsterList = new List<int>();
                SortedDictionary<int, MonsterIslandDataStatic> id = es.getMonsterIslandDataMap();
                foreach (var m in id)
                {
                    if (!items.ContainsKey(m.Key))
                        monsterList.Add(m.Key);
                }
                for (int j = 0; j < monsterList.Count; j++)
                {
                    id.Remove(monsterList[j]);
                }
                monsterList.Clear();
                var m2 = es.getMonsterMap();
                foreach (var m in m2)
                {
                    if (!items.ContainsKey(m.Key))
                        monsterList.Add(m.Key);
                }
                for (int j = 0; j < monsterList.Count; j++)
                {
                    m2.Remove(monsterList[j]);
                }
            }
            for (int i = 0; i < islist.Count; i++)
            {
                islands.Remove(islist[i]);
            }

            List<EntityStatic> unavlist = new List<EntityStatic>(items.Values);
            for (int i = 0; i < unavlist.Count; i++)
            {
                EntityStatic es = unavlist[i];
                if (es.getType() == EntityType.STRUCTURE)
                {
                    // Recipe references above the current version are removed from the structure's
                    // own book list. The book is the live list returned by getRecipes, not a copy.
                    List<RecipeStaticDbRef> recipeRefStructureList = new List<RecipeStaticDbRef>();
                    StructureStatic s = es as StructureStatic;
                    List<RecipeStaticDbRef> removeRecipes = s.getRecipeBook().getRecipes();
                    for (int j = 0; j < removeRecipes.Count; j++)
                    {
                        RecipeStatic r = removeRecipes[j].Object;
                        if (r.minVersion > GameServerState.Instance.getStaticDataVersion())
                        {
                            recipeRefStructureList.Add(removeRecipes[j]);
                        }
                    }
                    for (int j = 0; j < recipeRefStructureList.Count; j++)
                    {
                        removeRecipes.Remove(recipeRefStructureList[j]);
                    }
                }
                else if (es.getType() == EntityType.MONSTER)
                {
                    // The cast to GameStaticState requires the runtime object to be that type;
                    // otherwise an InvalidCastException is thrown here. Island entries whose
                    // island no longer resolves through island() after the pruning above are
                    // dropped.
                    MonsterDataContainer monster = ((GameStaticState)this).monsterContainer(es.getDatabaseID());
                    List<MonsterDataContainer.IslandEntry> islandsToRemove = new List<MonsterDataContainer.IslandEntry>();
                    for (int j = 0; j < monster.IslandData.Count; j++)
                    {
                        if (island(monster.IslandData[j].island.Id) == null)
                        {
                            islandsToRemove.Add(monster.IslandData[j]);
                        }
                    }
                    for (int j = 0; j < islandsToRemove.Count; j++)
                    {
                        monster.IslandData.Remove(islandsToRemove[j]);
                    }
                }
            }
            // WAIT is kept as an additive flag, and hasProperty guards each side so it is never
            // added or subtracted twice. Example: with version 5, a quest at 7 without WAIT gains
            // it; after the version reaches 7, a later call removes it.
            for (int i = 0; i < quests.Count; i++)
            {
                if (quests[i].minVersion > GameServerState.Instance.getStaticDataVersion() && !quests[i].hasProperty(PropertyType.WAIT))
                {
                    quests[i].properties += (int)PropertyType.WAIT;
                }
                else if (quests[i].minVersion <= GameServerState.Instance.getStaticDataVersion() && quests[i].hasProperty(PropertyType.WAIT))
                {
                    quests[i].properties -= (int)PropertyType.WAIT;
                }
            }
        }
        /// <summary>
        /// Items with level 0 take the level of the lowest-level recipe that rewards them. Items no
        /// recipe produces stay at 0, and items with a non-zero level are not touched.
        /// </summary>
        public void hackItemLevelsFromRecipes()
        {
            List<EntityStatic> unavailableItems = new List<EntityStatic>(items.Values);
            for (int i = 0; i < unavailableItems.Count; i++)
            {
                EntityStatic item = unavailableItems[i];
                if (item.getLevel() == 0)
                {
                    RecipeStatic r = getRecipeForEntity(item.getDatabaseID());
                    if (r != null)
                    {
                        item.internalSetLevel(r.getLevel());
                    }
                }
            }
        }
        /// <summary>
        /// The local builders shadow the fields of the same names, so the collections are read
        /// through this. GENERIC and RECIPE entries both go to the items array, and recipes are
        /// written again from the recipe list under RECIPES_KEY. Loot tables, genes, quests,
        /// achievements and portraits come from their own lists.
        /// </summary>
        public javax.json.JsonObject toJson()
        {
            javax.json.JsonArrayBuilder items = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder monsters = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder structures = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder decorations = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder recipes = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder islands = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder quests = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder achievements = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder portraits = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder xpTables = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder lootTables = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder monsterGenes = GameServerStateBase.getJsonFactory().createArrayBuilder();
            javax.json.JsonArrayBuilder spinnerBoards = GameServerStateBase.getJsonFactory().createArrayBuilder();

            List<EntityStatic> itemList = new List<EntityStatic>(this.items.Values);
            for (int i = 0; i < itemList.Count; i++)
            {
                EntityStatic item = itemList[i];
                if (item.getType() == EntityType.GENERIC)
                {
                    items.add(item.toJson());
                }
                else if (item.getType() == EntityType.RECIPE)
                {
                    items.add(item.toJson());
                }
                else if (item.getType() == EntityType.MONSTER)
                {
                    monsters.add((item as MonsterStatic).toJson());
                }
                else if (isStructure(item.getType()))
                {
                    structures.add((item as StructureStatic).toJson());
                }
                else if (isDecoration(item.getType()))
                {
                    decorations.add((item as DecorationStatic).toJson());
                }
                else if (item.getType() == EntityType.SPINNERBOARD)
                {
                    spinnerBoards.add((item as SpinnerBoardStatic).toJson());
                }
            }

            for (int i = 0; i < this.recipes.Count; i++)
            {
                RecipeStatic recipeStatic = this.recipes[i];
                recipes.add(recipeStatic.toJson());
            }

            for (int i = 0; i < this.islands.Count; i++)
            {
                islands.add(this.islands[i].toJson());
            }

            for (int i = 0; i < this.xpTables.Count; i++)
            {
                xpTables.add(this.xpTables[i].toJson());
            }

            for (int i = 0; i < this.lootTables.Count; i++)
            {
                lootTables.add(this.lootTables[i].toJson());
            }

            for (int i = 0; i < this.monsterGenes.Count; i++)
            {
                monsterGenes.add(this.monsterGenes[i].toJson());
            }

            for (int i = 0; i < this.quests.Count; i++)
            {
                quests.add(this.quests[i].toJson());
            }

            for (int i = 0; i < this.achievements.Count; i++)
            {
                achievements.add(this.achievements[i].toJson());
            }

            for (int i = 0; i < this.portraits.Count; i++)
            {
                portraits.add(this.portraits[i].toJson());
            }

            // Every section key is written, even when its array is empty, so the output carries
            // all the keys the constructor reads without checks.
            javax.json.JsonObject json = GameServerStateBase.getJsonFactory().createObjectBuilder()
                .add(PLAYER_STATIC_KEY, playerStaticState.toJson().build())
                .add(ITEMS_KEY, items.build())
                .add(MONSTERS_KEY, monsters.build())
                .add(STRUCTURES_KEY, structures.build())
                .add(DECORATIONS_KEY, decorations.build())
                .add(SPINNERBOARDS_KEY, spinnerBoards.build())
                .add(ISLANDS_KEY, islands.build())
                .add(RECIPES_KEY, recipes.build())
                .add(XPTABLES_KEY, xpTables.build())
                .add(LOOT_TABLES_KEY, lootTables.build())
                .add(MONSTER_GENES_KEY, monsterGenes.build())
                .add(QUESTS_KEY, quests.build())
                .add(ACHIEVEMENTS_KEY, achievements.build())
                .add(PORTRAITS_KEY, portraits.build())
                .add(OFFERS_KEY, Offer.dictToJsonArray(offers))
                .add(DAILY_QUESTS_KEY, dailyStaticState.toJson().build())
                .build();

            return json;
        }
        /// <summary>
        /// Linear search by exact name in ascending id order. The first match wins, and -1 means no
        /// item has that name.
        /// </summary>
        private int findItem(string name)
        {
            List<EntityStatic> itemList = new List<EntityStatic>(this.items.Values);
            for (int i = 0; i < itemList.Count; i++)
            {
                EntityStatic item = itemList[i];
                if (item.getName() == name)
                    return item.getDatabaseID();
            }
            return -1;
        }
        /// <summary>
        /// Overwrites any entity already registered under the same id.
        /// </summary>
        protected void registerItem(EntityStatic item)
        {
            items[item.getDatabaseID()] = item;
        }
        /// <summary>
        /// Keeps the first entity registered under an id and ignores later ones.
        /// </summary>
        protected void registerItemLoose(EntityStatic item)
        {
            if (!items.ContainsKey(item.getDatabaseID()))
                items[item.getDatabaseID()] = item;
        }
        /// <summary>
        /// Falls back to the server's token table when the id is not in the items map. An id found
        /// in neither gives null.
        /// </summary>
        public EntityStatic getItemByID(int databaseId)
        {
            EntityStatic ret = null;
            if (items.ContainsKey(databaseId))
            {
                ret = items[databaseId];
            }

            if (ret == null)
            {
                ret = token(databaseId);
            }

            return ret;
        }
        /// <summary>
        /// The explicit cast throws InvalidCastException when the stored entity is not a T. A
        /// missing id passes null through the cast and returns null.
        /// </summary>
        public static T findInEntities<T>(int databaseId, SortedDictionary<int, EntityStatic> entities) where T : EntityStatic
        {
            return (T)item(databaseId, entities);
        }
        public static U item<U>(int databaseId, SortedDictionary<int, U> entities) where U : class, DatabaseIDHolder
        {
            U ret = null;
            if (entities.ContainsKey(databaseId))
            {
                ret = entities[databaseId];
            }
            return ret;
        }
        public SpinnerBoardStatic spinnerBoard(int databaseId)
        {
            for (int i = 0; i < spinnerBoards.Count; i++)
            {
                SpinnerBoardStatic sb = spinnerBoards[i];
                if (sb.getDatabaseID() == databaseId)
                {
                    return sb;
                }
            }
            return null;
        }
        public List<SpinnerBoardStatic> getSpinnerBoards()
        {
            return spinnerBoards;
        }
        /// <summary>
        /// Uses an explicit cast on the getItemByID result, so an entity of another class under
        /// this id throws InvalidCastException. An id found nowhere returns null.
        /// </summary>
        public StructureStatic structure(int databaseId)
        {
            return (StructureStatic)getItemByID(databaseId);
        }
        public DecorationStatic decoration(int databaseId)
        {
            return (DecorationStatic)getItemByID(databaseId);
        }
        public RecipeStatic recipe(int databaseId)
        {
            for (int i = 0; i < recipes.Count; i++)
            {
                RecipeStatic r = recipes[i];
                if (r.getDatabaseID() == databaseId)
                {
                    return r;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the live map; callers that add or remove entries change this object's state
        /// directly.
        /// </summary>
        public SortedDictionary<int, EntityStatic> itemList()
        {
            return items;
        }
        public static List<EntityStatic> filterVisible(List<EntityStatic> items, bool visible)
        {
            List<EntityStatic> filteredItems = new List<EntityStatic>();
            for (int i = 0; i < items.Count; i++)
            {
                EntityStatic item = items[i];
                if (item.getInventoryVisible() == visible)
                {
                    filteredItems.Add(item);
                }
            }
            return filteredItems;
        }
        /// <summary>
        /// Keeps entities whose store-visible flag equals the requested value, preserving input
        /// order.
        /// </summary>
        public static List<EntityStatic> filterStoreVisible(List<EntityStatic> items, bool visible)
        {
            List<EntityStatic> filteredItems = new List<EntityStatic>();
            for (int i = 0; i < items.Count; i++)
            {
                EntityStatic item = items[i];
                if (item.getStoreVisible() == visible)
                {
                    filteredItems.Add(item);
                }
            }
            return filteredItems;
        }
        public static List<EntityStatic> filterType(List<EntityStatic> items, EntityType type)
        {
            List<EntityStatic> filteredItems = new List<EntityStatic>();
            for (int i = 0; i < items.Count; i++)
            {
                EntityStatic item = items[i];
                if (item.getType() == type)
                {
                    filteredItems.Add(item);
                }
            }
            return filteredItems;
        }
        public List<EntityStatic> itemsOfType(EntityType type)
        {
            List<EntityStatic> filteredItems = new List<EntityStatic>();
            List<EntityStatic> items = new List<EntityStatic>(this.items.Values);
            for (int i = 0; i < items.Count; i++)
            {
                EntityStatic item = items[i];
                if (item.getType() == type)
                {
                    filteredItems.Add(item);
                }
            }
            return filteredItems;
        }
        /// <summary>
        /// Both bounds are inclusive. Example: the range 3 to 5 keeps levels 3, 4 and 5.
        /// </summary>
        public static List<EntityStatic> filterLevel(List<EntityStatic> entities, int minLevel, int maxLevel)
        {
            List<EntityStatic> filteredEntities = new List<EntityStatic>();
            for (int i = 0; i < entities.Count; i++)
            {
                EntityStatic entity = entities[i];
                if (entity.getLevel() >= minLevel && entity.getLevel() <= maxLevel)
                {
                    filteredEntities.Add(entity);
                }
            }
            return filteredEntities;
        }
        public static List<EntityStatic> filterOrderFlag(List<EntityStatic> entities, bool flag)
        {
            List<EntityStatic> filteredEntities = new List<EntityStatic>();
            for (int i = 0; i < entities.Count; i++)
            {
                EntityStatic entity = entities[i];
                if (entity.getIncludeInOrders() == flag)
                {
                    filteredEntities.Add(entity);
                }
            }
            return filteredEntities;
        }
        /// <summary>
        /// Excludes by database id rather than by reference, and preserves the order of the input
        /// list. The cost grows with the product of the two list sizes.
        /// </summary>
        public static List<EntityStatic> filterExcludedList(List<EntityStatic> entities, List<EntityStatic> excludedEntities)
        {
            List<EntityStatic> filteredEntities = new List<EntityStatic>();
            for (int i = 0; i < entities.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < excludedEntities.Count; j++)
                {
                    if (excludedEntities[j].getDatabaseID() == entities[i].getDatabaseID())
                        found = true;
                }
                if (!found) filteredEntities.Add(entities[i]);
            }
            return filteredEntities;
        }
        public static List<EntityStatic> filterExcludedListRef(List<EntityStatic> entities, List<EntityStaticDbRef> excludedEntities)
        {
            List<EntityStatic> filteredEntities = new List<EntityStatic>();
            for (int i = 0; i < entities.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < excludedEntities.Count; j++)
                {
                    if (excludedEntities[j].Id == entities[i].getDatabaseID())
                        found = true;
                }
                if (!found) filteredEntities.Add(entities[i]);
            }
            return filteredEntities;
        }
        public static List<EntityStatic> filterCoinValue(List<EntityStatic> entities, int minCost, int maxCost, int islandId)
        {
            return filterCost(entities, GameServerStateBase.CoinsID(), minCost, maxCost, islandId);
        }
        /// <summary>
        /// Reads the count of the given currency from the entity's island-specific cost; if several
        /// entries match, the last one wins. An entity with no such cost counts as 0. Example: with
        /// minCost 0 and maxCost 100, an entity without a coin cost passes, while with minCost 1 it
        /// is excluded.
        /// </summary>
        public static List<EntityStatic> filterCost(List<EntityStatic> entities, int costDatabaseId, int minCost, int maxCost, int islandId)
        {
            List<EntityStatic> filteredEntities = new List<EntityStatic>();
            for (int i = 0; i < entities.Count; i++)
            {
                EntityStatic entity = entities[i];
                List<InventoryEntity> cost = entity.getCost(islandId);
                long costValue = 0;
                for (int j = 0; j < cost.Count; j++)
                {
                    InventoryEntity c = cost[j];
                    if (costDatabaseId == c.getDatabaseID())
                    {
                        costValue = c.getCount();
                    }
                }
                if (costValue >= minCost && costValue <= maxCost)
                {
                    filteredEntities.Add(entity);
                }
            }
            return filteredEntities;
        }

        /// <summary>
        /// SortedDictionary.Add throws ArgumentException on a duplicate id, unlike registerItem,
        /// which overwrites.
        /// </summary>
        private void addEntity(EntityStatic e)
        {
            items.Add(e.getDatabaseID(), e);
        }
        /// <summary>
        /// Adds only to the recipe list; the recipe is not registered in the items map the way the
        /// constructor registers recipes.
        /// </summary>
        public void addRecipe(RecipeStatic e)
        {
            recipes.Add(e);
        }
        public List<RecipeStatic> recipeList()
        {
            return recipes;
        }
        /// <summary>
        /// Picks the lowest-level recipe whose rewards contain the entity. The strict comparison
        /// keeps the first recipe found on ties. Example: recipes at levels 4 and 2 both reward id
        /// 10, so the level-2 recipe is returned. Recipes at level 999999 or above can never be
        /// chosen.
        /// </summary>
        public static RecipeStatic getRecipeForEntity(List<RecipeStatic> recipes, int entityId)
        {
            RecipeStatic ret = null;
            int lowestLevelRecipe = 999999; //start with a suitably huge number.
            for (int i = 0; i < recipes.Count; i++)
            {
                RecipeStatic r = recipes[i];
                if ((r != null) && (r.getLevel() < lowestLevelRecipe))
                {
                    List<InventoryEntity> rewards = r.getRewards();
                    for (int j = 0; j < rewards.Count; j++)
                    {
                        InventoryEntity reward = rewards[j];
                        if ((reward != null) && (reward.getDatabaseID() == entityId))
                        {
                            ret = r;
                            lowestLevelRecipe = r.getLevel();
                        }
                    }
                }
            }
            return ret;
        }
        public RecipeStatic getRecipeForEntity(int entityId)
        {
            return GameStaticStateBase.getRecipeForEntity(recipes, entityId);
        }
        /// <summary>
        /// Returns the first structure-like entity, in the order given, whose recipe book contains
        /// the recipe. When called through the instance overload this is ascending id order.
        /// </summary>
        public static StructureStatic getStructureForRecipe(IEnumerable<EntityStatic> entities, RecipeStatic r)
        {
            List<EntityStatic> items = new List<EntityStatic>(entities);
            for (int i = 0; i < items.Count; i++)
            {
                EntityStatic item = items[i];
                if (isStructure(item.getType()))
                {
                    StructureStatic s = (StructureStatic)item;
                    if (s.getRecipeBook().containsRecipe(r))
                        return s;
                }
            }
            return null;
        }
        public StructureStatic getStructureForRecipe(RecipeStatic r)
        {
            return getStructureForRecipe(items.Values, r);
        }
        /// <summary>
        /// These four types are all treated as structures by toJson and getStructureForRecipe.
        /// </summary>
        public static bool isStructure(EntityType type)
        {
            return type == EntityType.STRUCTURE || type == EntityType.OBSTACLE || type == EntityType.NURSERY || type == EntityType.CASTLE;
        }
        public static bool isDecoration(EntityType type)
        {
            return type == EntityType.DECORATION;
        }
        public IslandStatic island(int databaseId)
        {
            for (int i = 0; i < islands.Count; i++)
            {
                IslandStatic v = islands[i];
                if (v.getDatabaseID() == databaseId)
                {
                    return v;
                }
            }
            return null;
        }
        public PortraitStatic portrait(int databaseId)
        {
            for (int i = 0; i < portraits.Count; i++)
            {
                PortraitStatic v = portraits[i];
                if (v.getDatabaseID() == databaseId)
                {
                    return v;
                }
            }
            return null;
        }
        public XPTable xpTable(int databaseId)
        {
            for (int i = 0; i < xpTables.Count; i++)
            {
                XPTable v = xpTables[i];
                if (v.getDatabaseID() == databaseId)
                {
                    return v;
                }
            }
            return null;
        }
        public MonsterGene gene(int databaseId)
        {
            for (int i = 0; i < monsterGenes.Count; i++)
            {
                MonsterGene v = monsterGenes[i];
                if (v.getDatabaseID() == databaseId)
                {
                    return v;
                }
            }
            return null;
        }
        public LootTableStatic lootTable(int databaseId)
        {
            for (int i = 0; i < lootTables.Count; i++)
            {
                LootTableStatic v = lootTables[i];
                if (v.getDatabaseID() == databaseId)
                {
                    return v;
                }
            }
            return null;
        }
        /// <summary>
        /// Generic form of the per-type linear lookups; it returns the first element with a
        /// matching id, or null.
        /// </summary>
        public static T findInList<T>(int databaseId, List<T> list) where T : class, DatabaseIDHolder
        {
            for (int i = 0; i < list.Count; i++)
            {
                T v = list[i];
                if (v.getDatabaseID() == databaseId)
                {
                    return v;
                }
            }
            return null;
        }
        public List<LootTableStatic> getLootTables()
        {
            return lootTables;
        }
        public void addIsland(IslandStatic i)
        {
            islands.Add(i);
        }
        public List<IslandStatic> islandList()
        {
            return islands;
        }
        public QuestStatic quest(int staticId)
        {
            for (int i = 0; i < quests.Count; i++)
            {
                QuestStatic v = quests[i];
                if (v.getDatabaseID() == staticId)
                {
                    return v;
                }
            }
            return null;
        }
        public QuestStatic achievement(int staticId)
        {
            for (int i = 0; i < achievements.Count; i++)
            {
                QuestStatic v = achievements[i];
                if (v.getDatabaseID() == staticId)
                {
                    return v;
                }
            }
            return null;
        }
        /// <summary>
        /// Non-negative ids are looked up in the server's time-stamp table and give null when
        /// absent. A negative id always yields a new, unshared TimeStampStatic carrying that id.
        /// Example: timeStamp(-3) returns a fresh object with id -3 on every call.
        /// </summary>
        public TimeStampStatic timeStamp(int staticId)
        {
            SortedDictionary<int, TimeStampStatic> timeStamps = GameServerState.Instance.getTimeStamps();

            if (staticId >= 0)
            {
                if (timeStamps.ContainsKey(staticId))
                {
                    return timeStamps[staticId];
                }
                else
                    return null;
            }
            else
            {
                TimeStampStatic v = new TimeStampStatic();
                v.setDatabaseID(staticId);
                return v;
            }
        }
        /// <summary>
        /// A token table that is null, a negative id and a missing id all give null; only a present
        /// non-negative id returns a token.
        /// </summary>
        public TokenStatic token(int staticId)
        {
            SortedDictionary<int, TokenStatic> tokens = GameServerState.Instance.getTokens();
            if (tokens == null) return null;
            if (staticId >= 0)
            {
                if (tokens.ContainsKey(staticId))
                {
                    return tokens[staticId];
                }
                else
                    return null;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// The result is a position in monsterGenes, not an id. It is -1 when absent, and it
        /// changes if the list is reordered or modified.
        /// </summary>
        public int geneIndex(int id)
        {
            for (int i = 0; i < monsterGenes.Count; i++)
            {
                if (monsterGenes[i].getDatabaseID() == id) return i;
            }
            return -1;
        }
        public int geneIndex(MonsterGene gene)
        {
            int id = gene.getDatabaseID();
            return geneIndex(id);
        }
        /// <summary>
        /// This and the other list accessors below return the live collections, so changes made by
        /// callers affect lookups and toJson.
        /// </summary>
        public List<MonsterGene> monsterGeneList()
        {
            return monsterGenes;
        }
        public List<QuestStatic> questList()
        {
            return quests;
        }
        public List<QuestStatic> achievementList()
        {
            return achievements;
        }
        public SortedDictionary<int, Offer> offerList()
        {
            return offers;
        }
        public List<PortraitStatic> portraitList()
        {
            return portraits;
        }
        public PlayerStateStatic getPlayerStaticState()
        {
            return playerStaticState;
        }

        public DailyQuestStaticState getDailyQuestStaticState()
        {
            return dailyStaticState;
        }
    }
}
