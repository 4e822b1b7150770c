/*
 * Creates a horizontal list view under a parent and styles it with a 6-unit scrollbar and then the
 * shared scroll view style.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Factories;
using UnityEngine;

public static class HorizontalListViewFactory
{
    public static UIHorizontalListView Create(Transform parent)
    {
        var listView = UIRect.Create<UIHorizontalListView>(parent, null);
        SetStyle(listView);
        return listView;
    }

    public static void SetStyle(UIHorizontalListView listView)
    {
        // Does nothing on null.
        if(listView == null) return;
        listView.SetScrollbarThickness(6f);
        ScrollViewFactory.SetStyle(listView);
    }
}
