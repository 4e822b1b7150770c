/*
 * Holds one list row of RouteView cells, which it parents to itself and spaces out horizontally
 * across its own width, with Space between neighbours.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectRoute.Routes
{
public class RouteViewsListViewItem : PeldaRia.UI.ListView.UIListViewItem
{
    private List<RouteView> items = new List<RouteView>();

    public float Space { get; set; }
    public int Count => items.Count;

    public void Add(RouteView item)
    {
        // Reparents the view so it is laid out and moves with this row.
        item.Parent = transform;
        items.Add(item);
    }

    /// <summary>
    /// Only drops the reference; the caller must destroy or reparent the view.
    /// </summary>
    public void Remove(RouteView item)
    {
        items.Remove(item);
    }

    public void RemoveAt(int index)
    {
        items.RemoveAt(index);
    }

    public void RemoveLast()
    {
        if (items.Count > 0)
        {
            RemoveAt(items.Count - 1);
        }
    }

    public RouteView Get(int index)
    {
        return items[index];
    }

    /// <summary>
    /// Returns null on an empty row, whereas Get throws for an index out of range.
    /// </summary>
    public RouteView GetLast()
    {
        if (items.Count > 0)
        {
            return items[items.Count - 1];
        }

        return null;
    }

    protected override void LayoutChildren()
    {
        base.LayoutChildren();

        PeldaRia.UI.HorizontalLayout.LayoutGroup(items, new Rect(0, 0, Width, Height), Space);
    }
}
}
