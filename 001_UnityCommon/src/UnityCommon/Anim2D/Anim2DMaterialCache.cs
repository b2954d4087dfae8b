namespace UnityCommon.Anim2D
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Shares one material per distinct MaterialProperties, counting its users.
    /// </summary>
    public static class Anim2DMaterialCache
    {
        private class Entry
        {
            public MaterialProperties properties;
            public Material material;
            public int users;
        }

        private static Dictionary<MaterialProperties, Entry> byProperties = new Dictionary<MaterialProperties, Entry>();
        private static Dictionary<Material, Entry> byMaterial = new Dictionary<Material, Entry>();

        /// <summary>
        /// Returns the shared material for these properties, or a new material of its own when
        /// unique is set.
        /// </summary>
        public static Material CreateMaterial(MaterialProperties properties, bool unique)
        {
            Entry entry;
            if (unique || !byProperties.TryGetValue(properties, out entry))
            {
                entry = new Entry { properties = properties, material = BuildMaterial(properties) };
                if (!unique)
                {
                    byProperties[properties] = entry;
                }
                byMaterial[entry.material] = entry;
            }
            entry.users++;
            return entry.material;
        }

        /// <summary>
        /// Drops one use of a material made here. A material nobody uses any more is destroyed
        /// when destroyWhenUnused is set, and otherwise stays cached for the next user.
        /// </summary>
        public static void ReturnMaterial(Material material, bool destroyWhenUnused)
        {
            Entry entry;
            if (material == null || !byMaterial.TryGetValue(material, out entry))
            {
                return;
            }
            entry.users--;
            if (entry.users <= 0 && destroyWhenUnused)
            {
                byMaterial.Remove(material);
                Entry cached;
                if (byProperties.TryGetValue(entry.properties, out cached) && cached == entry)
                {
                    byProperties.Remove(entry.properties);
                }
                Object.Destroy(material);
            }
        }

        private static Material BuildMaterial(MaterialProperties properties)
        {
            Material material = new Material(properties.shader);
            material.mainTexture = properties.texture;
            material.SetTexture("_AlphaTex", properties.alpha);
            material.color = properties.color;
            if (properties.renderQueue != 0)
            {
                material.renderQueue = properties.renderQueue;
            }
            return material;
        }
    }
}
