/*
 * Implements MetricsData with every method as a no-op, so code that needs a metrics sink can be
 * given this one and have all recorded fields discarded. construct returns null instead of a JSON
 * object, so a caller that builds output from it must handle null. The class has no access
 * modifier and so is internal to its assembly.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared.Command {
    class NullMetricsData : MetricsData {
        public NullMetricsData() {}
        public void add(string field, Entity entity) {}
        public void add(string field, TeleportResults results) { }
        public void add(string field, Quest quest) {  }
        public void add(string field, EntityStatic entity) { }
        public void add(string field, RecipeStatic recipe) { }
        public void add(string field, InventoryEntity entity) { }
        public void add(string field, Structure structure) { }
        public void add(string field, Monster monster) { }

        public void add(string field, int number) { }
        public void add(string field, long number) { }
        public void add(string field, float number) { }
        public void add(string field, double number) { }
        public void add(string field, string value) { }
        public void add(string field, bool value) { }
        public void add(string field, Friend friend) { }
        public void add(string field, MailSystem.Mail value) { }
        public void add(string field, JsonObject json) { }
        public void add(string field, JsonArray json) { }
        public void add(string field, ServerCommand.ValidationCode validationCode) { }
        public void addItemList(string field, IList<InventoryEntity> items) { }
        public void addFriendList(string field, List<Friend> friends) { }
        public void setPlayerLevelAfter(int playerLevelAfter) { }

        /// <summary>
        /// Returns null, not an empty object, and ignores the playerData builder it is given.
        /// </summary>
        public JsonObject construct(JsonObjectBuilder playerData) { return null; }
    }
}
