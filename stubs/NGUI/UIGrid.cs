// Stands in for the NGUI package (Tasharen's UI framework for Unity): UIGrid and UITable, which lay
// their child transforms out in rows.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Sorting
    {
        None,
        Custom,
    }

    public delegate void OnReposition();

    public float cellWidth = 200f;
    public float cellHeight = 200f;
    // Cells per row; 0 keeps every cell on one row.
    public int maxPerLine;
    public Sorting sorting = Sorting.None;
    public bool animateSmoothly;
    public System.Comparison<Transform> onCustomSort;
    public OnReposition onReposition;

    // The children in layout order.
    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            list.Add(transform.GetChild(i));
        }
        if (onCustomSort != null)
        {
            list.Sort(onCustomSort);
        }
        return list;
    }

    public Transform GetChild(int index)
    {
        List<Transform> list = GetChildList();
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    public void AddChild(Transform t)
    {
        if (t != null)
        {
            t.parent = transform;
            Reposition();
        }
    }

    // Lays out the other children as if t were gone; t itself stays where it is.
    public bool RemoveChild(Transform t)
    {
        List<Transform> list = GetChildList();
        if (!list.Remove(t))
        {
            return false;
        }
        Arrange(list);
        return true;
    }

    public virtual void Reposition()
    {
        Arrange(GetChildList());
    }

    // Row by row, left to right and downwards: cell (x, y) sits at (x * cellWidth, -y * cellHeight).
    void Arrange(List<Transform> list)
    {
        int x = 0;
        int y = 0;
        foreach (Transform t in list)
        {
            Vector3 pos = t.localPosition;
            t.localPosition = new Vector3(x * cellWidth, -y * cellHeight, pos.z);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                y++;
            }
        }
        if (onReposition != null)
        {
            onReposition();
        }
    }

    protected virtual void Start()
    {
        Reposition();
    }
}

public class UITable : MonoBehaviour
{
    // Cells per row; 0 keeps every cell on one row.
    public int columns;
    public Vector2 padding = Vector2.zero;
    public System.Comparison<Transform> onCustomSort;

    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (t.gameObject.activeSelf)
            {
                list.Add(t);
            }
        }
        if (onCustomSort != null)
        {
            list.Sort(onCustomSort);
        }
        return list;
    }

    // Each column is as wide as its widest cell and each row as tall as its tallest, measured on the
    // cells' widgets, with padding around every cell; cells start at the top left.
    public void Reposition()
    {
        List<Transform> list = GetChildList();
        int cols = columns > 0 ? columns : Mathf.Max(1, list.Count);
        int rows = (list.Count + cols - 1) / cols;
        Bounds[] bounds = new Bounds[list.Count];
        float[] colWidth = new float[cols];
        float[] rowHeight = new float[rows];
        for (int i = 0; i < list.Count; i++)
        {
            bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i], list[i]);
            colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
            rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
        }
        for (int i = 0; i < list.Count; i++)
        {
            float x = padding.x;
            for (int c = 0; c < i % cols; c++)
            {
                x += colWidth[c] + padding.x * 2f;
            }
            float y = -padding.y;
            for (int r = 0; r < i / cols; r++)
            {
                y -= rowHeight[r] + padding.y * 2f;
            }
            Vector3 pos = list[i].localPosition;
            list[i].localPosition = new Vector3(x - bounds[i].min.x, y - bounds[i].max.y, pos.z);
        }
    }

    protected virtual void Start()
    {
        Reposition();
    }
}
