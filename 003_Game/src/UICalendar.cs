/*
 * Draws a six-week month grid from the game server's clock, also in the editor, marking the server
 * date and the date from internalNow. Both timestamps are milliseconds since the Unix epoch,
 * turned into DateTime values by adding their ticks to the epoch's. Awake fills the dates and
 * draws once if GameServerState exists. Update recomputes the dates every frame and, whenever the
 * server day changes, jumps back to the current month and redraws. NextMonth and LastMonth move
 * the shown month and redraw at once.
 */
using System;

[UnityEngine.ExecuteInEditMode]
public class UICalendar : UnityEngine.MonoBehaviour
{
    [Sirenix.OdinInspector.ShowInInspector]
    public UICalendarDay dayPrefab;
    [Sirenix.OdinInspector.ShowInInspector]
    public UITable table;
    [Sirenix.OdinInspector.ShowInInspector]
    public UILabel headerLabel;

    private DateTime currentMonth;
    private DateTime currentDate;
    private DateTime currentRealDate;
    private DateTime lastUpdateDate;
    private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private void Awake()
    {
        UpdateDates();
        currentMonth = currentDate;

        if (Game.GameServerState.InstanceExists)
            Redraw();
    }

    void UpdateDates()
    {
        if (!Game.GameServerState.InstanceExists)
            return;

        var serverTimeSpan = TimeSpan.FromMilliseconds(Game.GameServerState.Instance.getTime().getLong());
        // The result has unspecified kind but holds the UTC date: 86,400,000 ms gives 2 January
        // 1970.
        currentDate = new DateTime(serverTimeSpan.Ticks + epoch.Ticks);

        var realTimeSpan = TimeSpan.FromMilliseconds(Game.GameServerState.Instance.internalNow().getLong());
        currentRealDate = new DateTime(realTimeSpan.Ticks + epoch.Ticks);
    }

    private void Update()
    {
        if (!Game.GameServerState.InstanceExists)
            return;

        UpdateDates();

        // lastUpdateDate starts at its default, so the first frame with a server redraws even if
        // Awake could not.
        if (lastUpdateDate.Year != currentDate.Year ||
            lastUpdateDate.Month != currentDate.Month ||
            lastUpdateDate.Day != currentDate.Day)
        {
            currentMonth = currentDate;
            Redraw();
        }
    }

    [Sirenix.OdinInspector.ShowInInspector]
    public void Redraw()
    {
        lastUpdateDate = currentDate;
        // Old cells are destroyed before the new ones are added.
        NGUITools.DestroyChildren(table.transform);

        var first = new DateTime(currentMonth.Year, currentMonth.Month, 1);
        var previousMonth = first.AddMonths(-1);
        var nextMonth = first.AddMonths(1);

        // 42 cells are six weeks of seven days, enough for any month.
        for (int i = 0; i < 42; i++)
        {
            var day = UnityEngine.Object.Instantiate(dayPrefab.gameObject).GetComponent<UICalendarDay>();
            day.gameObject.SetActive(true);
            day.transform.parent = table.transform;
            day.transform.localScale = UnityEngine.Vector3.one;
            // Cells start on the Sunday on or before the 1st: if the 1st is a Wednesday (DayOfWeek
            // 3), cell 0 is three days earlier.
            day.Date = first.AddDays(-(int)first.DayOfWeek + i);

            if (day.Date.Month != first.Month)
            {
                // Days of the neighbouring months are drawn at half alpha.
                day.GetComponent<UIWidget>().alpha = 0.5f;
            }

            // The server date takes precedence; the internalNow date is marked only when it falls
            // on another day.
            if (day.Date == currentDate.Date)
            {
                day.backingSprite.sprite2D = day.currentDaySprite;
            }
            else if (day.Date == currentRealDate.Date)
            {
                day.backingSprite.sprite2D = day.currentRealDaySprite;
            }
        }

        table.Reposition();

        headerLabel.text = string.Format("{0} {1}", System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(first.Month), first.Year);
    }

    public void NextMonth()
    {
        // Normalising to the 1st keeps AddMonths from clamping a day such as the 31st.
        currentMonth = new DateTime(currentMonth.Year, currentMonth.Month, 1).AddMonths(1);
        Redraw();
    }

    public void LastMonth()
    {
        currentMonth = new DateTime(currentMonth.Year, currentMonth.Month, 1).AddMonths(-1);
        Redraw();
    }
}
