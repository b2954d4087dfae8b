// Stands in for the NGUI package (Tasharen's UI framework for Unity): buttons, toggles, text input,
// progress bars, sliders and scroll bars. Headless there is no pointer: code sets their values and
// calls their handlers itself; the change callbacks run as in NGUI.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled,
    }

    protected State mState = State.Normal;

    public State state { get { return mState; } set { SetState(value, false); } }

    // Nothing is drawn headless, so the state change needs no colour transition.
    public virtual void SetState(State state, bool instant)
    {
        mState = state;
    }
}

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    bool mIsEnabled = true;

    public AlphaSprite normalSprite2D { get; set; }

    public bool isEnabled
    {
        get { return enabled && mIsEnabled; }
        set
        {
            mIsEnabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }
}

public class UIToggle : MonoBehaviour
{
    static readonly List<UIToggle> list = new List<UIToggle>();

    public static UIToggle current;

    // Toggles sharing a non-zero group are exclusive: turning one on turns the others off.
    public int group;
    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive;
    bool mStarted;

    // Before Start the value is the starting state.
    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted)
            {
                startsActive = value;
            }
            else if (group == 0 || value)
            {
                Set(value);
            }
        }
    }

    void OnEnable()
    {
        list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }

    void Start()
    {
        if (!mStarted)
        {
            mStarted = true;
            Set(startsActive);
        }
    }

    void Set(bool state)
    {
        if (mIsActive == state)
        {
            return;
        }
        if (state && group != 0)
        {
            foreach (UIToggle other in list.ToArray())
            {
                if (other != this && other.group == group && other.mIsActive)
                {
                    other.Set(false);
                }
            }
        }
        mIsActive = state;
        UIToggle previous = current;
        current = this;
        EventDelegate.Execute(onChange);
        current = previous;
    }
}

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public UILabel label;
    // The longest value kept; 0 for no limit.
    public int characterLimit;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mValue = "";
    string mDefaultText = "";

    // Shown by the label while the value is empty.
    public string defaultText
    {
        get { return mDefaultText; }
        set
        {
            mDefaultText = value ?? "";
            UpdateLabel();
        }
    }

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit)
            {
                v = v.Substring(0, characterLimit);
            }
            if (v == mValue)
            {
                return;
            }
            mValue = v;
            UpdateLabel();
            UIInput previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }

    // There is no keyboard focus headless.
    public void RemoveFocus()
    {
    }

    void UpdateLabel()
    {
        if (label != null)
        {
            label.text = mValue.Length > 0 ? mValue : mDefaultText;
        }
    }
}

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;

    public UIWidget foregroundWidget;
    public UIWidget backgroundWidget;
    // With 2 or more steps the value snaps to one of them (0, 1/(n-1), ... 1).
    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    float mValue = 1f;

    public float value
    {
        get
        {
            return numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue;
        }
        set
        {
            float before = this.value;
            mValue = Mathf.Clamp01(value);
            if (before == this.value)
            {
                return;
            }
            ForceUpdate();
            UIProgressBar previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }

    public float alpha
    {
        get
        {
            if (foregroundWidget != null)
            {
                return foregroundWidget.alpha;
            }
            return backgroundWidget != null ? backgroundWidget.alpha : 1f;
        }
        set
        {
            if (foregroundWidget != null)
            {
                foregroundWidget.alpha = value;
            }
            if (backgroundWidget != null)
            {
                backgroundWidget.alpha = value;
            }
        }
    }

    // The foreground shows the value as its fill.
    public void ForceUpdate()
    {
        UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
        if (sprite != null)
        {
            sprite.fillAmount = value;
        }
    }
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UISlider
{
}
