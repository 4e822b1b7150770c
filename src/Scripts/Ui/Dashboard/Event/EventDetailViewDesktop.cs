/*
 * Desktop variant of the event detail view. Initialize adds an author label inside raceInfo, and
 * Set fills it once the base Set has run. LayoutChildren places raceInfo, the start-list button
 * and the riders label with desktop margins, then hands over to the base layout.
 */
using Sydenor;
using Sydenor.Backend.Event;
using Sydenor.UI.Dashboard;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System;
using UnityEngine;
using EventType = Sydenor.Backend.Event.EventType;

namespace Sydenor.UI.Dashboard.Event
{
    public class EventDetailViewDesktop : EventDetailViewBase
    {
        private UILabel raceAuthorLabel;

        protected override void Initialize()
        {
            base.Initialize();

            // The label is parented to raceInfo, so it is positioned relative to that container
            // rather than to this view.
            raceAuthorLabel = LabelFactory.Create(raceInfo.transform, 16, FontTypeFace.Proportional);
            raceAuthorLabel.Color = Colors.LightGray;
            raceAuthorLabel.Alignment = TextAnchor.MiddleLeft;
        }

        public override void Set(string raceName, EventType eventType, string authorName, DateTime startTimeUtc, int rider, bool passwordRequired, bool smartTrainersOnly, bool inProgress)
        {
            base.Set(raceName, eventType, authorName, startTimeUtc, rider, passwordRequired, smartTrainersOnly, inProgress);

            // The author name is passed as a formatting argument to the localized
            // "raceAuthorLabel" string.
            raceAuthorLabel.Text = I18n.Dashboard.Get("raceAuthorLabel", authorName);
        }

        protected override void LayoutChildren()
        {
            raceInfo.Layout(0, 0, 0, 0, 23, 40, 0, 0);
            // The 23 is the same inset used as the left offset on the line above, applied once for
            // each side. For example, a 600-wide view gives raceInfo a width of 554.
            raceInfo.Width = Width - 23 * 2;

            StartListButton.Layout(1, 1, 1, 1, 0, 0, 25, 20);
            raceRidersLabel.Layout(0, 1, 0, 1, 23, 0, 0, 18);

            // The base layout runs last, after the desktop-specific positions have been assigned.
            base.LayoutChildren();
        }
    }
}
