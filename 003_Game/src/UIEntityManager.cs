/*
 * Ticks game entities once per frame in LateUpdate. Selected entities tick every frame, and the
 * rest share a round-robin budget.
 */
using UnityCommon;
using UnityEngine;
using UnityCommon.Singleton;

public class UIEntityManager : SingletonBehaviour<UIEntityManager>
{
    /// <summary>
    /// Position of the round-robin over unselected entities; it persists across frames.
    /// </summary>
    private int currentIdx;
    protected BetterList<UIGameEntity> entities = new BetterList<UIGameEntity>();

    private void Start()
    {
    }

    private void LateUpdate()
    {
        for (int i = 0; i < entities.size; i++)
        {
            var e = entities[i];
            if (e.isActiveAndEnabled && e.IsSelected )
                e.Tick();
        }

        float frames = 1.0f / Time.deltaTime;
        // The budget is the list size divided by the frame rate, at least one. At 60 fps with 120
        // entities, two unselected entities tick per frame, so each one ticks about once a second.
        var idx = System.Math.Max(1, (int) (entities.size / frames));
        if (currentIdx >= entities.size)
            currentIdx = 0;
        // The batch stops at the end of the list instead of wrapping, and the index resets at the
        // start of the next frame.
        for (int i = 0; i < idx && currentIdx < entities.size; i++)
        {
            var e = entities[currentIdx];
            if (e.isActiveAndEnabled && !e.IsSelected )
                e.Tick();
            currentIdx++;
        }
    }

    public void Add(UIGameEntity entity)
    {
        entities.Add(entity);
    }

    public void Remove(UIGameEntity entity)
    {
        entities.Remove(entity);
    }

    public void Clear()
    {
        entities.Clear();
    }
}
