/*
 * Maps a level to the animation of the highest configured level that is not above it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityCommon.Util;

[Serializable]
public class LevelAnimation
{
    [Serializable]
    public class LevelAnimationLookup : UDictionary<int, AnimData2DRef> { }
    public LevelAnimationLookup animationLookup;

    List<int> sortedLevels;

    /// <summary>
    /// Keys are sorted in descending order on first use and cached. With keys 1, 5 and 10, level 7
    /// returns the entry for 5, and a level below 1 returns null.
    /// </summary>
    public AnimData2DRef GetAnimation(int level)
    {
        AnimData2DRef result = null;

        // sort the levels once
        if (sortedLevels == null)
        {
            sortedLevels = animationLookup.Keys.ToList();
            sortedLevels.Sort(SortDescending);
        }

        // find which asset to grab
        for (int i = 0; i < sortedLevels.Count; ++i)
        {
            int nextLevel = sortedLevels[i];
            if (level >= nextLevel)
            {
                result = animationLookup[nextLevel];
                break;
            }
        }
        return result;
    }

    int SortDescending(int x, int y)
    {
        return y.CompareTo(x);
    }
}
