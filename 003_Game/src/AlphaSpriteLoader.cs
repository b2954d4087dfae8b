using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads one AlphaSprite at a time through the DLC lookup on its owner's coroutines. Starting a
/// load, or cancelLoad, drops the pending one, so only the latest request calls back.
/// </summary>
public class AlphaSpriteLoader
{
    private MonoBehaviour owner;
    private Coroutine loading;

    public void load(MonoBehaviour owner, AlphaSpriteRef spriteRef, Action<AlphaSprite> loaded)
    {
        cancelLoad();

        // An unset reference has nothing to load.
        if (!spriteRef || owner == null)
        {
            return;
        }

        this.owner = owner;
        loading = owner.StartCoroutine(Load(spriteRef, loaded));
    }

    public void cancelLoad()
    {
        if (loading != null && owner != null)
        {
            owner.StopCoroutine(loading);
        }
        loading = null;
    }

    private IEnumerator Load(AlphaSpriteRef spriteRef, Action<AlphaSprite> loaded)
    {
        DLC.WaitForObjLoadRequest<AlphaSprite> request = new DLC.WaitForObjLoadRequest<AlphaSprite>(spriteRef);
        yield return request;

        loading = null;
        if (request.Result != null && loaded != null)
        {
            loaded(request.Result);
        }
    }
}
