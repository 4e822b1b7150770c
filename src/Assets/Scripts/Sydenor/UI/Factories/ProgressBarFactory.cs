/*
 * Creates a progress bar at a default height and styles it with a White20 track and a yellow fill,
 * each with a float.MaxValue corner radius.
 */
using PeldaRia.UI;
using Sydenor.UI;
using UnityEngine;

public static class ProgressBarFactory
{
    /// <summary>
    /// Public and writable, so a change applies to every bar created afterward.
    /// </summary>
    public static float DefaultHeight = 12f;

    public static UIProgressBar Create(Transform parent)
    {
        var progressBar = UIRect.Create<UIProgressBar>(parent, null);
        progressBar.Height = DefaultHeight;
        SetStyle(progressBar);
        return progressBar;
    }

    public static void SetStyle(UIProgressBar progressBar)
    {
        if (progressBar == null) return;
        progressBar.BackgroundColor = Colors.White20;
        progressBar.FillView.BackgroundColor = Colors.Yellow;
        progressBar.SetCornerRadius(float.MaxValue);
        // A layout pass is forced before the fill view's corner radius is set.
        progressBar.NeedsLayoutChildren = true;
        progressBar.LayoutChildrenIfNeeded();
        progressBar.FillView.SetCornerRadius(float.MaxValue);
    }
}
