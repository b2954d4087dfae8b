using UnityEngine;
using Game;

public class StatPageScript : MonoBehaviour
{
    public UIGrid grid;

    public void Init(UIGameEntity entity)
    {
        // The first invalid entry stops the whole loop, so later rows are skipped too, and the
        // grid is not repositioned.
        foreach(StatBase entry in entity.statEntries)
        {
            if (!entry.Valid(entity))
            {
                return;
            }

            GameObject newEntry = NGUITools.AddChild(grid.gameObject, entry.gameObject);
            newEntry.GetComponent<StatBase>().Init(entity);

            Vector2 bgWidgetSize = GetComponent<UIWidget>().localSize;
            // Each row takes the page widget's width and a fixed height of 60.
            newEntry.GetComponent<StatBase>().GetComponent<UIWidget>().SetDimensions((int)bgWidgetSize.x, 60);
        }

        grid.Reposition();
    }
}
