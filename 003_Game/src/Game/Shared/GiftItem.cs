/*
 * Plain data holder for a gift's ids, amount, level, island, slots and credit value.
 */
namespace Game.Shared {
    public class GiftItem {
        public string id;
        public int dbId;
        public int amount;
        public int lvl;
        public int islandId;
        public int slots;
        public int creditValue;

        public GiftItem() { }
    }
}
