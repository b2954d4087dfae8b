using UnityEngine;
using Game;

public class StatPageScript : MonoBehaviour
{
    public UIGrid grid;

    public void Init(UIGameEntity entity)
    {
        // Invalid entries are skipped, later rows are still added, and the
        // grid is repositioned afterwards.
        foreach(StatBase entry in entity.statEntries)
        {
            if (!entry.Valid(entity))
            {
                continue;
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
