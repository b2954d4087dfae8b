/*
 * Tooltip showing the level at which a target entity unlocks.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityCommon.Singleton;
using System.Text.RegularExpressions;

public class UnlockLevelTooltip : MonoBehaviour
{
    public Canvas canvas;
    public Text label;

    private Coroutine destroyInCo;

    public void Init(UIGameEntity target)
    {
        // Three above the target's renderer, so it draws on top.
        canvas.sortingOrder = target.GetAnimRenderer().SortingLayerOrder + 3;

        // Braces here match literally, so level 5 turns "{LEVEL}" into "5".
        label.text = Regex.Replace(SOLVEDEXLocalization.Instance.getString("LABEL_UNLOCKS_AT_LEVEL"), "{LEVEL}", target.InstanceItem.getStaticData().getLevel().ToString());
    }

    /// <summary>
    /// Waits in scaled time.
    /// </summary>
    IEnumerator DestroyIn(float time)
    {
        yield return new WaitForSeconds(time);

        Destroy(gameObject);
    }
}
