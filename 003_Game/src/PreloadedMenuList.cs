/*
 * Asset type holding a list of menu prefabs, plus a serializable DLC.ObjectRef typed to that
 * asset.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuPrefabList: ScriptableObject
{
    public List<GameObject> menuPrefabs = new List<GameObject>();
}

[System.Serializable]
public class MenuPrefabListRef : DLC.ObjectRef<MenuPrefabList> { }
