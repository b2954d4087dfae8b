namespace UnityCommon.Anim2D
{
    using System.Collections.Generic;
    using UnityCommon.Singleton;
    using UnityEngine;

    /// <summary>
    /// Shares one running controller between every renderer that shows the same animation with the
    /// same properties, and updates those controllers once per frame.
    /// </summary>
    public class AnimController2DCache : SingletonBehaviour<AnimController2DCache>
    {
        public class Item
        {
            public AnimController2D controller;
            public AnimData2D data;
            public AnimData2DProperties properties;
            public int users;
        }

        private List<Item> items = new List<Item>();

        public Item Acquire(AnimData2D data, AnimData2DProperties properties)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].data == data && items[i].properties == properties)
                {
                    items[i].users++;
                    return items[i];
                }
            }
            Item item = new Item { data = data, properties = properties, users = 1 };
            item.controller = AnimController2D.Create();
            if (properties != null)
            {
                item.controller.bakedBaseline = properties.bakedBaseline;
                item.controller.TimeScale = properties.timeScale;
            }
            item.controller.Init(data);
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Drops one user; the last one returns the controller to its pool.
        /// </summary>
        public void Release(Item item)
        {
            item.users--;
            if (item.users <= 0 && items.Remove(item))
            {
                item.controller.Destroy();
            }
        }

        private void LateUpdate()
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].controller.Update(Time.deltaTime);
            }
        }
    }
}
