/*
 * Draws a fixed-width panel with a dark title bar, holding the split name on the left and the
 * distance on the right, above a list of result rows. Awake attaches the
 * SplitResultsViewController, which feeds the panel through SetTitle and SetRows. SetRows resizes
 * the panel and requests a relayout; LayoutChildren then places the title bar and stacks the rows
 * beneath it. Rows are created on demand and, when fewer are needed, are hidden rather than
 * removed.
 */
using System.Collections.Generic;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    /// <summary>
    /// Panel of the split ahead during a ride: its name, the distance to it and a few results (the leaders and
    /// the rider's own place).
    /// </summary>
    public class SplitResultsView : UIView
    {
        /// <summary>
        /// Shared by the panel, the title bar and the Row label widths, so changing it resizes all
        /// of them.
        /// </summary>
        private const float ViewWidth = 240;
        private const float TitleHeight = 36;
        /// <summary>
        /// Vertical step between rows, used both for each row's position and for the panel height.
        /// </summary>
        private const float RowHeight = 24;

        private UIView titleView;
        private UILabel titleLabel;
        private UILabel distanceLabel;
        /// <summary>
        /// Grows to the largest row count passed so far; entries that are not needed stay in the
        /// list, deactivated.
        /// </summary>
        private readonly List<Row> rows = new List<Row>();

        public SplitResultsViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<SplitResultsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Width = ViewWidth;
            BackgroundColor = Colors.Black70;
            SetCornerRadius(16);

            titleView = UIRect.Create<UIView>(transform, "titleView");
            titleView.Size = new Vector2(ViewWidth, TitleHeight);
            titleView.BackgroundColor = Colors.Black;
            titleView.CornerRadius = new Vector4(16, 16, 0, 0);

            // This label is 150 wide (240 - 90) and sits next to the 80 wide distance label.
            titleLabel = LabelFactory.Create(titleView.transform, string.Empty, 14, FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Size = new Vector2(ViewWidth - 90, TitleHeight);

            distanceLabel = LabelFactory.Create(titleView.transform, string.Empty, 14, FontTypeFace.Monospaced);
            distanceLabel.name = "distanceLabel";
            distanceLabel.Color = Colors.LightGray;
            distanceLabel.Alignment = TextAnchor.MiddleRight;
            distanceLabel.Size = new Vector2(80, TitleHeight);
        }

        public void SetTitle(string splitName, string distanceToSplit)
        {
            titleLabel.Text = splitName;
            distanceLabel.Text = distanceToSplit;
        }

        /// <summary>
        /// Sets the rows of results: position, name and time; the highlighted one is the rider's.
        /// </summary>
        public void SetRows(IList<(string position, string name, string time, bool highlighted)> values)
        {
            // Creates rows only for the shortfall, so a later call with fewer values reuses the
            // existing ones.
            while (rows.Count < values.Count)
            {
                rows.Add(new Row(transform));
            }

            for (int i = 0; i < rows.Count; i++)
            {
                // Rows beyond values.Count are hidden but keep their old text until they are
                // reused.
                rows[i].SetActive(i < values.Count);
                if (i < values.Count)
                {
                    rows[i].Set(values[i].position, values[i].name, values[i].time, values[i].highlighted);
                }
            }

            // The height is the title, the rows and 8 of padding: 4 values give 36 + 4 * 24 + 8 =
            // 140, and no values give 44 with every row hidden.
            Height = TitleHeight + values.Count * RowHeight + 8;
            // LayoutChildren must run again so that newly created rows get a position.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Layout(0, 0, 0, 0, 0, 0, 0, 0);
            titleLabel.Layout(0, 0.5f, 0, 0.5f, 12, 0, 0, 0);
            distanceLabel.Layout(1, 0.5f, 1, 0.5f, 0, 0, 12, 0);

            for (int i = 0; i < rows.Count; i++)
            {
                // Rows start 4 below the title bar: row 0 at 40, row 1 at 64 and row 2 at 88.
                rows[i].Layout(TitleHeight + 4 + i * RowHeight);
            }
        }

        /// <summary>
        /// One result line. Its three labels are parented directly to the panel, not to a
        /// container, so each is shown, hidden and placed on its own.
        /// </summary>
        private class Row
        {
            private readonly UILabel positionLabel;
            private readonly UILabel nameLabel;
            private readonly UILabel timeLabel;

            public Row(Transform parent)
            {
                positionLabel = LabelFactory.Create(parent, string.Empty, 14, FontTypeFace.Monospaced);
                positionLabel.Alignment = TextAnchor.MiddleRight;
                positionLabel.Size = new Vector2(30, RowHeight);

                nameLabel = LabelFactory.Create(parent, string.Empty, 14, FontTypeFace.Proportional);
                nameLabel.Alignment = TextAnchor.MiddleLeft;
                // The name label is 110 wide (240 - 130) and sits between the 30 wide position
                // label and the 80 wide time label.
                nameLabel.Size = new Vector2(ViewWidth - 130, RowHeight);

                timeLabel = LabelFactory.Create(parent, string.Empty, 14, FontTypeFace.Monospaced);
                timeLabel.Alignment = TextAnchor.MiddleRight;
                timeLabel.Size = new Vector2(80, RowHeight);
            }

            public void SetActive(bool active)
            {
                positionLabel.Active = active;
                nameLabel.Active = active;
                timeLabel.Active = active;
            }

            public void Set(string position, string name, string time, bool highlighted)
            {
                // The rider's own row is drawn in yellow and all other rows in white.
                var color = highlighted ? Colors.Yellow : Colors.White;
                positionLabel.Text = position;
                positionLabel.Color = color;
                nameLabel.Text = name;
                nameLabel.Color = color;
                timeLabel.Text = time;
                timeLabel.Color = color;
            }

            public void Layout(float top)
            {
                positionLabel.Layout(0, 0, 0, 0, 4, top, 0, 0);
                nameLabel.Layout(0, 0, 0, 0, 42, top, 0, 0);
                timeLabel.Layout(1, 0, 1, 0, 0, top, 12, 0);
            }
        }
    }
}
