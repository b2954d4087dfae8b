/*
 * Tracks which tiles of a rectangular grid are closed and which world entity occupies each one.
 * Each tile is one int in tiles, indexed row-major by to1D. Bit 0 holds the closed flag, bits 1–22
 * an object id and bits 23–30 a path id. The constructor clears every object id and closes the
 * tiles whose static placeableTiles flag is true. addEntity and removeEntity keep entityMap and
 * the tiles' object ids in step. In those two methods checkStatus only decides whether a mismatch
 * is logged. getStatus and checkStatus read the packed bits to answer Open, Occupied and Disabled
 * queries.
 */
using System.Collections.Generic;
using javax.json;

namespace Game.Shared {
    public abstract class GridBase {
        protected string userId;
        protected int islandId;
        protected GridStatic staticData;
        protected int[] tiles;
        /// <summary>
        /// Keyed by instance id, which is also the value written into the tiles an entity covers.
        /// </summary>
        protected SortedDictionary<int, WorldEntity> entityMap;
        protected List<FogPatch> fogPatches;
        protected List<Entity> hiddenObjects;

        public GridBase() { }

        public GridBase(string userId, int islandId, GridStatic data) {
            this.userId = userId;
            this.islandId = islandId;
            this.staticData = data;

            this.entityMap = new SortedDictionary<int, WorldEntity>();
            // staticData must be assigned first, because getWidth and getHeight read it.
            this.tiles = new int[getWidth() * getHeight()];

            for (int i = 0; i < getWidth() * getHeight(); ++i) {
                this.SetObjID(i, OBJID_INVALID);

                // placeableTiles must have at least width*height entries, or this loop runs past
                // its end.
                if (staticData.placeableTiles[i]) {
                    this.SetIsClosed(i, 1);
                }
            }
        }

        public void setUserId(string userId) {
            this.userId = userId;
        }

        public GridStatic getStaticData() {
            return this.staticData;
        }

        public int getGridId() {
            return staticData.gridId;
        }

        public int getWidth() {
            return getStaticData().width;
        }

        public int getHeight() {
            return getStaticData().height;
        }

        public WorldEntity findInstanceItem(int id) {
            if (entityMap.ContainsKey(id)) {
                return entityMap[id];
            }

            return null;
        }

        private void SetObjID(int index, int id) {
            // Clears bits 1–22 and ORs in the id masked to 22 bits. A closed tile 0x1 given id 5
            // becomes 0x1 | (5 << 1) = 0xB. Ids above 0x3fffff lose their high bits.
            this.tiles[index] = (this.tiles[index] & ~(OBJ_BITMASK << OBJ_BITSHIFT)) | ((id & OBJ_BITMASK) << OBJ_BITSHIFT);
        }

        private int GetObjID(int index) {
            return ((this.tiles[index] >> OBJ_BITSHIFT) & OBJ_BITMASK);
        }

        private void SetPathID(int index, int id) {
            // Same pattern for bits 23–30, keeping only the low 8 bits of the id.
            this.tiles[index] = (this.tiles[index] & ~(PATH_BITMASK << PATH_BITSHIFT)) | ((id & PATH_BITMASK) << PATH_BITSHIFT);
        }

        private int GetPathID(int index) {
            return ((this.tiles[index] >> PATH_BITSHIFT) & PATH_BITMASK);
        }

        private void SetIsClosed(int index, int val) {
            this.tiles[index] = (this.tiles[index] & ~(ISCLOSED_BITMASK << ISCLOSED_BITSHIFT)) | ((val & ISCLOSED_BITMASK) << ISCLOSED_BITSHIFT);
        }

        private bool GetIsClosed(int index) {
            return (((this.tiles[index] >> ISCLOSED_BITSHIFT) & ISCLOSED_BITMASK) != 0);
        }

        public void addEntity(WorldEntity m) {
            // A second entity with an instance id already in the map is ignored, and no tiles are
            // written.
            if (entityMap.ContainsKey(m.getInstanceId())) {
                return;
            }

            entityMap.Add(m.getInstanceId(), m);

            // With ignoreObjID 0, empty tiles are skipped and any occupied or closed tile fails
            // the check. A failure is only logged, and the entity is still placed below.
            if (!this.checkStatus(TileStatus.Open, m.getX(), m.getY(), m.getFlippedWidth(), m.getFlippedHeight(), false, 0)) {
                GameServerState.debugPrintCommand("Placing {0} on {1} this should be fixed(probably bad placement of starting objects?)  grid wasn't empty when adding object to gridId: {2} at: {3},{4}", m.getStaticData().getName(), staticData.name, this.getGridId(), m.getX(), m.getY());
            }

            // The width and height passed here are already flipped, so the flip argument is never
            // used. If the footprint runs past the right or bottom edge, no tile is written.
            SetObjID(m.getInstanceId(), m.getX(), m.getY(), m.getFlippedWidth(), m.getFlippedHeight());
        }

        public void removeEntity(WorldEntity m) {
            if (!entityMap.ContainsKey(m.getInstanceId())) {
                return;
            }

            entityMap.Remove(m.getInstanceId());

            // An Occupied check ignoring this instance id passes only if every tile in the
            // footprint holds this id and none is closed.
            if (!this.checkStatus(TileStatus.Occupied, m.getX(), m.getY(), m.getFlippedWidth(), m.getFlippedHeight(), false, m.getInstanceId())) {
                GameServerState.debugPrintCommand("grid wasn't occupied when removing object at gridId: {0} at: {1},{2}", this.getGridId(), m.getX(), m.getY());
            }

            // Writing 0 (OBJID_INVALID) marks the footprint empty again, whatever ids the tiles
            // held before.
            SetObjID(0, m.getX(), m.getY(), m.getFlippedWidth(), m.getFlippedHeight());
        }

        public SortedDictionary<int, WorldEntity> getEntities() {
            // Returns the live map. Changing it directly does not update the tile ids.
            return this.entityMap;
        }

        public TileStatus getStatus(int gridX, int gridY) {
            // Coordinates outside the grid count as Disabled rather than raising an error.
            if (gridX < 0 || gridX >= this.getWidth() || gridY < 0 || gridY >= this.getHeight()) {
                return TileStatus.Disabled;
            }

            int pos          = to1D(gridX, gridY);
            int objId        = this.GetObjID(pos);

            // A closed tile reports Disabled even if it also holds an object id.
            if (GetIsClosed(pos)) {
                return TileStatus.Disabled;
            }

            if (objId != OBJID_INVALID) {
                return TileStatus.Occupied;
            }

            return TileStatus.Open;
        }

        public enum TileStatus {
            Open = 0,
            Occupied,
            Disabled,
        };

        public void SetObjID(int objId, int originX, int originY, int width, int height) {
            // Only the right and bottom edges are checked. A footprint that does not fit writes
            // nothing, rather than writing the part that does fit.
            if (originX + width > this.getWidth() || originY + height > this.getHeight()) {
                return;
            }

            for (int y = originY; y < originY + height; ++y) {
                for (int x = originX; x < originX + width; ++x) {
                    this.SetObjID(to1D(x, y), objId);
                }
            }
        }

        /// <summary>
        /// With the default ignoreObjID of -1 nothing is skipped, because stored ids are masked to
        /// zero or above. Every tile must then be unclosed and hold 0.
        /// </summary>
        public bool isOpen(int originX, int originY, int width, int height, bool flip, int ignoreObjID = -1) {
            return checkStatus(TileStatus.Open, originX, originY, width, height, flip, ignoreObjID);
        }

        public bool checkStatus(TileStatus status, int originX, int originY, int width, int height, bool flip, int ignoreObjID) {
            // flip swaps the footprint, so a 2×3 entity is checked as 3×2.
            if (flip) {
                int tmp = width;
                width = height;
                height = tmp;
            }

            if (originX + width > this.getWidth() || originY + height > this.getHeight() || originX < 0 || originY < 0) {
                return false;
            }

            for (int y = originY; y < originY + height; ++y) {
                for (int x = originX; x < originX + width; ++x) {
                    int pos   = to1D(x, y);
                    int objId = this.GetObjID(pos);

                    bool isClosed = this.GetIsClosed(pos);

                    // A closed tile passes only when Disabled is asked for. An unclosed tile
                    // holding ignoreObjID is skipped. Any other unclosed tile fails if it is
                    // occupied or if Occupied is asked for. So Occupied can pass only on tiles
                    // holding the ignored id, and Disabled also passes on empty open tiles.
                    if (isClosed) {
                        if (status != TileStatus.Disabled) {
                            return false;
                        }
                    } else if (objId != ignoreObjID) {
                        if (objId != 0 || status == TileStatus.Occupied) {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private int to1D(int x, int y) {
            // Row-major layout: on a grid 10 wide, (3,2) maps to 2*10+3 = 23.
            return y * this.getWidth() + x;
        }

        /// <summary>
        /// Packed tile layout: bit 0 closed, bits 1–22 object id, bits 23–30 path id.
        /// </summary>
        private const int ISCLOSED_BITSHIFT = 0;
        private const int ISCLOSED_BITMASK = 0x1;

        private const int OBJ_BITSHIFT = 1;
        private const int OBJ_BITMASK = 0x3fffff;

        private const int PATH_BITSHIFT = 23;
        private const int PATH_BITMASK = 0xff;

        /// <summary>
        /// An object id of 0 means the tile is empty.
        /// </summary>
        private const int OBJID_INVALID = 0;
    }
}
