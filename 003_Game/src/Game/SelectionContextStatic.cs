using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Which entities on the grid may be touched, authored as an asset. Grid.AllowTouch checks the
    /// rules in order and the first non-empty one decides: BlackListAll, the entity script type
    /// lists (matched by the runtime type of the listed prefabs), then the static entity lists.
    /// </summary>
    public class SelectionContextStatic : ScriptableObject
    {
        [SerializeField]
        private bool blackListAll;

        [SerializeField]
        private List<UIGameEntity> whiteList = new List<UIGameEntity>();

        [SerializeField]
        private List<UIGameEntity> blackList = new List<UIGameEntity>();

        [SerializeField]
        private List<EntityStatic> whiteListEntity = new List<EntityStatic>();

        [SerializeField]
        private List<EntityStatic> blackListEntity = new List<EntityStatic>();

        public bool BlackListAll
        {
            get { return blackListAll; }
        }

        public List<UIGameEntity> WhiteList
        {
            get { return whiteList; }
        }

        public List<UIGameEntity> BlackList
        {
            get { return blackList; }
        }

        public List<EntityStatic> WhiteListEntity
        {
            get { return whiteListEntity; }
        }

        public List<EntityStatic> BlackListEntity
        {
            get { return blackListEntity; }
        }
    }
}
