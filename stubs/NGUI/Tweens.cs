// Stands in for the NGUI package (Tasharen's UI framework for Unity): UITweener and the tweens the
// game uses. An enabled tween advances each frame by the engine's Time.deltaTime (after its delay),
// eases linearly from 'from' to 'to' over its duration, and once it reaches the end sets the final
// value, disables itself and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public class UITweener : MonoBehaviour
{
    // The tween whose onFinished is running.
    public static UITweener current;

    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor;
    int mDirection = 1;
    bool mStarted;
    float mDelayLeft;

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    public void Play(bool forward)
    {
        mDirection = forward ? 1 : -1;
        enabled = true;
    }

    // Back to the start of the current direction (the 'from' end when playing forward).
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mDirection < 0 ? 1f : 0f;
        OnUpdate(mFactor, false);
    }

    public float tweenFactor
    {
        get { return mFactor; }
        set { mFactor = Mathf.Clamp01(value); }
    }

    public void AddOnFinished(EventDelegate del)
    {
        EventDelegate.Add(onFinished, del);
    }

    public void RemoveOnFinished(EventDelegate del)
    {
        EventDelegate.Remove(onFinished, del);
    }

    public virtual void SetStartToCurrentValue()
    {
    }

    public virtual void SetEndToCurrentValue()
    {
    }

    // Applies the tween at factor f (0 = from, 1 = to).
    protected virtual void OnUpdate(float f, bool isFinished)
    {
    }

    protected void OnDisable()
    {
        mStarted = false;
    }

    protected void Update()
    {
        float delta = Time.deltaTime;
        if (!mStarted)
        {
            mStarted = true;
            mDelayLeft = delay;
        }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= delta;
            return;
        }
        mFactor += duration > 0f ? mDirection * delta / duration : mDirection;
        bool finished = false;
        if ((mDirection > 0 && mFactor >= 1f) || (mDirection < 0 && mFactor <= 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            finished = true;
        }
        OnUpdate(mFactor, finished);
        if (finished)
        {
            enabled = false;
            UITweener previous = current;
            current = this;
            // As NGUI does: the listeners run from the list while onFinished starts anew (so a
            // listener that clears it clears only the new one); those not one-shot go back on it.
            List<EventDelegate> finishing = onFinished;
            onFinished = new List<EventDelegate>();
            EventDelegate.Execute(finishing);
            foreach (EventDelegate del in finishing)
                EventDelegate.Add(onFinished, del);
            current = previous;
        }
    }

    // The first component of type T on this object, without adding one.
    protected T Find<T>() where T : Component
    {
        T[] found = GetComponents<T>();
        return found.Length > 0 ? found[0] : null;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = Vector3.Lerp(from, to, f);
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }

    public override void SetEndToCurrentValue()
    {
        to = value;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = Vector3.Lerp(from, to, f);
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }

    public override void SetEndToCurrentValue()
    {
        to = value;
    }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

    // Euler angles are interpolated, so 0 to 360 makes a whole turn.
    protected override void OnUpdate(float f, bool isFinished)
    {
        value = Quaternion.Euler(Vector3.Lerp(from, to, f));
    }

    public override void SetStartToCurrentValue()
    {
        from = value.eulerAngles;
    }

    public override void SetEndToCurrentValue()
    {
        to = value.eulerAngles;
    }
}

// Tweens the alpha of the widget or panel on this object (or its own value when there is none).
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    float mAlpha = 1f;

    public float value
    {
        get
        {
            UIRect rect = Find<UIRect>();
            return rect != null ? rect.alpha : mAlpha;
        }
        set
        {
            mAlpha = value;
            UIRect rect = Find<UIRect>();
            if (rect != null)
            {
                rect.alpha = value;
            }
        }
    }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = Mathf.Lerp(from, to, f);
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }

    public override void SetEndToCurrentValue()
    {
        to = value;
    }
}

// Tweens the colour of the widget on this object (or its own value when there is none).
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    Color mColor = Color.white;

    public Color value
    {
        get
        {
            UIWidget widget = Find<UIWidget>();
            return widget != null ? widget.color : mColor;
        }
        set
        {
            mColor = value;
            UIWidget widget = Find<UIWidget>();
            if (widget != null)
            {
                widget.color = value;
            }
        }
    }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = Color.Lerp(from, to, f);
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }

    public override void SetEndToCurrentValue()
    {
        to = value;
    }
}

// Tweens the width of the widget on this object (or its own value when there is none).
public class TweenWidth : UITweener
{
    public int from = 100;
    public int to = 100;

    int mWidth = 100;

    public int value
    {
        get
        {
            UIWidget widget = Find<UIWidget>();
            return widget != null ? widget.width : mWidth;
        }
        set
        {
            mWidth = value;
            UIWidget widget = Find<UIWidget>();
            if (widget != null)
            {
                widget.width = value;
            }
        }
    }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = Mathf.RoundToInt(Mathf.Lerp(from, to, f));
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }

    public override void SetEndToCurrentValue()
    {
        to = value;
    }
}
