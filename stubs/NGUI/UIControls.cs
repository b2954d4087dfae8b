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
        Disabled,
    }

    // Nothing is drawn headless, so the state change shows nothing.
    public void SetState(State state, bool instant)
    {
    }
}

public class UIButton : UIButtonColor
{
    bool mIsEnabled = true;

    // What a prefab wires to the button; NGUI sends OnClick to the tapped object.
    public List<EventDelegate> onClick = new List<EventDelegate>();

    void OnClick()
    {
        if (isEnabled)
        {
            EventDelegate.Execute(onClick);
        }
    }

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
    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    // Toggles of one group (other than 0) are tabs: turning one on turns the others off, and the
    // one on stays on when tapped.
    public int group;

    static readonly List<UIToggle> list = new List<UIToggle>();
    bool mIsActive;
    bool mStarted;

    void OnEnable()
    {
        list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }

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

    void Start()
    {
        if (!mStarted)
        {
            mStarted = true;
            Set(startsActive);
        }
    }

    // A tap turns the toggle over (its onChange runs).
    void OnClick()
    {
        if (enabled)
        {
            value = !value;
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
                if (other != this && other != null && other.group == group)
                {
                    other.Set(false);
                }
            }
        }
        mIsActive = state;
        EventDelegate.Execute(onChange);
    }
}

public class UIInput : MonoBehaviour
{
    public UILabel label;
    // The longest value kept; 0 for no limit.
    public int characterLimit;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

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
            EventDelegate.Execute(onChange);
        }
    }

    // There is no keyboard focus headless.
    public void RemoveFocus()
    {
    }

    // The player's return key ends the typing: the input sends its onSubmit.
    public void Submit()
    {
        EventDelegate.Execute(onSubmit);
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
            EventDelegate.Execute(onChange);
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
