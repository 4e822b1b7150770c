/*
 * Shows the time spent in each training zone as rows of a zone label, a coloured bar scaled by the
 * zone's share and the time. There is one page for power zones and one for heart rate zones.
 * AddZoneValues rebuilds the page list, keeping only pages whose times and shares are both given,
 * and shows the first page. The previous and next buttons step through pages via ShowPage, which
 * clamps the index and hides each button at its end. Row labels are created on demand and reused
 * across pages. SetRowCount hides unused rows and sets the height.
 */
using System.Collections.Generic;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Time spent in each power zone and in each heart rate zone during the ride, one page each; the previous and
    /// next buttons switch between the pages.
    /// </summary>
    public abstract class ActivityZonesViewBase : UIView
    {
        private const string PrevIconPath = "Images/Icons/arrow-left";
        private const string NextIconPath = "Images/Icons/arrow-right";
        private const float TitleHeight = 48;
        private const float RowHeight = 30;
        private const float LabelWidth = 40;
        private const float TimeWidth = 80;

        private UILabel titleLabel;
        private readonly List<(UILabel zone, UIView bar, UILabel time)> rows = new List<(UILabel zone, UIView bar, UILabel time)>();
        /// <summary>
        /// Each page holds its title and the caller's own lists, so changes made to those lists
        /// appear on the next ShowPage.
        /// </summary>
        private readonly List<(string title, List<double> times, List<double> percents)> pages =
            new List<(string title, List<double> times, List<double> percents)>();
        /// <summary>
        /// Kept between 0 and the last page index, or 0 when there are no pages.
        /// </summary>
        private int pageIndex;

        public UIButton PrevButton { get; private set; }
        public UIButton NextButton { get; private set; }

        protected abstract float ViewWidth { get; }

        /// <summary>
        /// Bar space after two 25 margins, the zone label, the time column and 20 of gaps: 447 - 50
        /// - 40 - 80 - 20 = 257 on desktop, 150 on mobile.
        /// </summary>
        private float BarMaxWidth => ViewWidth - 50 - LabelWidth - TimeWidth - 20;

        protected override void Initialize()
        {
            base.Initialize();

            Width = ViewWidth;
            Height = TitleHeight + 20;
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            titleLabel = LabelFactory.Create(transform, string.Empty, 25, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Size = new Vector2(ViewWidth - 150, TitleHeight);

            PrevButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(PrevIconPath), ButtonSize.Plain, ButtonStyle.Round);
            PrevButton.name = "PrevButton";
            PrevButton.OnClick.AddListener(() => ShowPage(pageIndex - 1));

            NextButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(NextIconPath), ButtonSize.Plain, ButtonStyle.Round);
            NextButton.name = "NextButton";
            NextButton.OnClick.AddListener(() => ShowPage(pageIndex + 1));

            // ShowPage needs both buttons, so it runs after they exist; with no pages it shows the
            // general zones title and no rows.
            ShowPage(0);
        }

        /// <summary>
        /// Sets the times (seconds) and shares (%) of the zones; a page without values is left out.
        /// </summary>
        public void AddZoneValues(List<double> powerZonesTime, List<double> powerZonesPercent,
            List<double> hrZonesTime = null, List<double> hrZonesPercent = null)
        {
            // Earlier pages are dropped; a pair with either list null is left out, so nulls
            // everywhere leave no pages.
            pages.Clear();
            if (powerZonesTime != null && powerZonesPercent != null)
            {
                pages.Add((I18n.Other.Get("activityDetailPowerZonesLabel"), powerZonesTime, powerZonesPercent));
            }
            if (hrZonesTime != null && hrZonesPercent != null)
            {
                pages.Add((I18n.Other.Get("activityDetailHeartRateZonesLabel"), hrZonesTime, hrZonesPercent));
            }

            ShowPage(0);
        }

        private void ShowPage(int index)
        {
            // Max(0, ...) keeps the upper bound valid with no pages (index becomes 0); with two
            // pages, -1 becomes 0 and 2 becomes 1.
            pageIndex = Mathf.Clamp(index, 0, Mathf.Max(0, pages.Count - 1));
            PrevButton.Active = pageIndex > 0;
            // With one page or none, both buttons are hidden.
            NextButton.Active = pageIndex < pages.Count - 1;

            if (pages.Count == 0)
            {
                titleLabel.Text = I18n.Other.Get("activityDetailZonesLabel");
                SetRowCount(0);
                return;
            }

            var page = pages[pageIndex];
            titleLabel.Text = page.title;
            // Unequal lists are cut to the shorter one, e.g. 7 times and 6 shares give 6 rows.
            int count = Mathf.Min(page.times.Count, page.percents.Count);
            for (int i = 0; i < count; i++)
            {
                SetRow(i, page.times[i], page.percents[i]);
            }

            SetRowCount(count);
        }

        private void SetRow(int index, double time, double percent)
        {
            while (rows.Count <= index)
            {
                var zone = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
                zone.Color = Colors.White;
                zone.Size = new Vector2(LabelWidth, RowHeight);

                var bar = UIRect.Create<UIView>(transform, "zoneBar");
                bar.Height = RowHeight - 10;
                bar.SetCornerRadius(4);

                var timeLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
                timeLabel.Color = Colors.White50;
                timeLabel.Alignment = TextAnchor.MiddleRight;
                timeLabel.Size = new Vector2(TimeWidth, RowHeight);

                rows.Add((zone, bar, timeLabel));
            }

            var row = rows[index];
            // The zone label is derived from the row index, so zones are numbered by their
            // position in the list.
            row.zone.Text = Sydenor.Utils.Units.FormatZone(index);
            // Colours repeat when there are more zones than ZoneColors entries.
            row.bar.BackgroundColor = Colors.ZoneColors[index % Colors.ZoneColors.Length];
            // The share is clamped to 0 to 100 % and the bar is never narrower than 2, e.g. 25 %
            // on desktop gives 64.25, and 0 % shows a 2-wide stub.
            row.bar.Width = Mathf.Max(2, (float) (BarMaxWidth * Mathf.Clamp01((float) percent / 100f)));
            row.time.Text = TimeFormatter.Format(time, TimeFormat.Style1);
        }

        private void SetRowCount(int count)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i].zone.Active = i < count;
                rows[i].bar.Active = i < count;
                rows[i].time.Active = i < count;
            }

            // For example 7 zones give 48 + 210 + 20 = 278.
            Height = TitleHeight + count * RowHeight + 20;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Layout(0, 0, 0, 0, 25, 10, 0, 0);
            // Next sits 25 from the right edge, and Previous sits to its left with a 10 gap.
            NextButton.Layout(1, 0, 1, 0, 0, 10, 25, 0);
            PrevButton.Layout(1, 0, 1, 0, 0, 10, 25 + NextButton.Width + 10, 0);

            for (int i = 0; i < rows.Count; i++)
            {
                float top = TitleHeight + 10 + i * RowHeight;
                rows[i].zone.Layout(0, 0, 0, 0, 25, top, 0, 0);
                // The bar starts 10 after the zone label and 5 lower, which centres its 20-high
                // body in the 30-high row.
                rows[i].bar.Layout(0, 0, 0, 0, 25 + LabelWidth + 10, top + 5, 0, 0);
                rows[i].time.Layout(1, 0, 1, 0, 0, top, 25, 0);
            }
        }
    }
}
