using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command
{
    /// <summary>
    /// Extra fields a command records about what it did while processing (the entities, items,
    /// counts and results involved); construct turns them, with the player data, into the metrics
    /// object. NullMetricsData accepts every call and discards it.
    /// </summary>
    public interface MetricsData
    {
        void add(string field, Entity entity);
        void add(string field, TeleportResults results);
        void add(string field, Quest quest);
        void add(string field, EntityStatic entity);
        void add(string field, RecipeStatic recipe);
        void add(string field, InventoryEntity entity);
        void add(string field, Structure structure);
        void add(string field, Monster monster);

        void add(string field, int number);
        void add(string field, long number);
        void add(string field, float number);
        void add(string field, double number);
        void add(string field, string value);
        void add(string field, bool value);
        void add(string field, Friend friend);
        void add(string field, MailSystem.Mail value);
        void add(string field, JsonObject json);
        void add(string field, JsonArray json);
        void add(string field, ServerCommand.ValidationCode validationCode);
        void addItemList(string field, IList<InventoryEntity> items);
        void addFriendList(string field, List<Friend> friends);
        void setPlayerLevelAfter(int playerLevelAfter);

        JsonObject construct(JsonObjectBuilder playerData);
    }
}
