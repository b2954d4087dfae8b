/*
 * Holds one calendar cell's date; setting Date also writes the day of the month into dateLabel, so
 * dateLabel must already be assigned. Clicked raises OnSelect with this cell and does nothing
 * without subscribers.
 */
using System;

public class UICalendarDay : UnityEngine.MonoBehaviour
{
    public delegate void Selected(UICalendarDay day);
    public event Selected OnSelect;

    DateTime date_;
    [Sirenix.OdinInspector.ShowInInspector]
    public DateTime Date
    {
        get
        {
            return date_;
        }
        set
        {
            date_ = value;
            dateLabel.text = date_.Day.ToString();
        }
    }

    [Sirenix.OdinInspector.ShowInInspector]
    public UILabel dateLabel;
    [Sirenix.OdinInspector.ShowInInspector]
    public UI2DSprite backingSprite;
    [Sirenix.OdinInspector.ShowInInspector]
    public AlphaSprite currentDaySprite;
    [Sirenix.OdinInspector.ShowInInspector]
    public AlphaSprite currentRealDaySprite;

    public void Clicked()
    {
        if (OnSelect != null)
        {
            OnSelect.Invoke(this);
        }
    }
}
