using System.Collections.Generic;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    /// <summary>
    /// Bar of the career levels, one segment a level, the reached ones in the level's color.
    /// </summary>
    public class CareerProgressView : UIView
    {
        private const float SegmentSpace = 4f;

        private readonly List<UIView> segments = new List<UIView>();
        private int levelsCount;

        /// <summary>
        /// Sets the number of levels, the reached level (from 1) and its color.
        /// </summary>
        public void Set(int levelsCount, int order, Color color)
        {
            this.levelsCount = levelsCount;

            // Segments are only ever added. Surplus segments are deactivated and reused by later
            // calls.
            while (segments.Count < levelsCount)
            {
                var segment = Create<UIView>(transform, "Segment");
                segment.RaycastTarget = false;
                segments.Add(segment);
            }

            for (int i = 0; i < segments.Count; i++)
            {
                segments[i].Active = i < levelsCount;
                // order counts from 1, so order 3 colors the first three segments and order 0
                // colors none.
                segments[i].BackgroundColor = i < order ? color : Colors.White25;
            }

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Returning early avoids dividing by zero when there are no levels.
            if (levelsCount == 0)
            {
                return;
            }

            // With Width 100, 5 levels and a 4 px gap: (100 - 16) / 5 = 16.8, giving positions 0,
            // 20.8, 41.6 and so on.
            float width = (Width - (levelsCount - 1) * SegmentSpace) / levelsCount;
            for (int i = 0; i < levelsCount; i++)
            {
                segments[i].Size = new Vector2(width, Height);
                segments[i].Position = new Vector2(i * (width + SegmentSpace), 0);
                segments[i].SetCornerRadius(float.MaxValue);
            }
        }
    }
}
