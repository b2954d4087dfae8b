using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Text keys of the tips shown on the load screen.
/// </summary>
public class LoadingScreenTips : ScriptableObject
{
    public List<string> tips = new List<string>();

    /// <summary>
    /// One of the tip keys at random; empty when there are none.
    /// </summary>
    public string RandomTip()
    {
        if (tips == null || tips.Count == 0)
        {
            return string.Empty;
        }

        return tips[Random.Range(0, tips.Count)];
    }
}

[System.Serializable]
public class LoadingScreenTipsRef : DLC.ObjectRef<LoadingScreenTips> { }
