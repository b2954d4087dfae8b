using System.Collections.Generic;
using UnityEngine;

namespace UnityCommon.PolyManager2D
{
    /// <summary>
    /// Hands out pick ids for objects drawn in the per-pixel pick pass. An id is drawn as an opaque
    /// RGB colour (24 bits), so the pixel read back tells which object is there. 0 means no id.
    /// </summary>
    public static class PickIDGenerator
    {
        private static Dictionary<uint, GameObject> objects = new Dictionary<uint, GameObject>();
        private static List<uint> released = new List<uint>();
        private static uint nextID = 1;

        public static uint GenerateIDForGameObject(GameObject go)
        {
            uint id;
            if (released.Count > 0)
            {
                id = released[released.Count - 1];
                released.RemoveAt(released.Count - 1);
            }
            else
            {
                id = nextID++;
            }
            objects[id] = go;
            return id;
        }

        public static void ReleaseID(uint id)
        {
            if (objects.Remove(id))
            {
                released.Add(id);
            }
        }

        /// <summary>
        /// The object an id was generated for, or null for 0, a released id or a destroyed object.
        /// </summary>
        public static GameObject GetGameObject(uint id)
        {
            GameObject go;
            return objects.TryGetValue(id, out go) ? go : null;
        }

        public static void renderid_2_color(uint id, out byte r, out byte g, out byte b)
        {
            r = (byte)((id >> 16) & 0xFF);
            g = (byte)((id >> 8) & 0xFF);
            b = (byte)(id & 0xFF);
        }

        public static uint color_2_renderid(byte r, byte g, byte b)
        {
            return ((uint)r << 16) | ((uint)g << 8) | b;
        }
    }
}
