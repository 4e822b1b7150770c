/*
 * Draws the detailed group-ride gap bar: a leader icon at 128, the main rider's icon placed by
 * their time gap, and gray pins for clusters of other riders placed by route distance.
 * UpdateMainRider moves the rider icon and fills the gap and savings labels. UpdateOtherRiders
 * builds a route-distance window around the leader, splits the riders in it into up to ten groups
 * and lays out one pin per group. Pins stay in groupPins and are reused by changing GroupId, which
 * also shows or hides them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Magnet
{
    public class DetailMagnetView : MagnetViewBase
    {
        private const int ViewWidth = 200;
        private const int ViewHeight = 60;
        private const int ForegroundHeight = 40;
        
        private const int LeaderIconSize = 24;
        private const int RiderIconSize = 20;

        private const int MaxDisplayedGroups = 10;

        private const float DefaultMaxGapSeconds = 20F;
        
        private const string LeaderIcon = "Images/Icons/icon-leader";
        private const string RiderIcon = "Images/Icons/icon-cyclist";
        
        /// <summary>
        /// The gap at which the rider icon reaches either end of the bar; larger gaps are clamped.
        /// It also sets the width of the route window in UpdateOtherRiders.
        /// </summary>
        public float MaxGapSeconds { get; set; } = DefaultMaxGapSeconds;
        
        private UIImage leaderImage;
        private UIImage mainRiderImage;
        private UILabel riderGapLabel;
        private UILabel riderSavingLabel;
        
        private readonly List<Group> groups = new List<Group>();
        private readonly List<GroupPin> groupPins = new List<GroupPin>();
        /// <summary>
        /// Last non-zero leader distance passed to UpdateOtherRiders, so calls that leave it out
        /// reuse the previous value.
        /// </summary>
        private double leaderRouteDistance;
        protected UIView foregroundView;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(ViewWidth, ViewHeight);
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16f);

            foregroundView = UIRect.Create<UIView>(transform);
            foregroundView.name = "foregroundView";
            foregroundView.BackgroundColor = Colors.Black;
            foregroundView.SetCornerRadius(16f);

            leaderImage = UIRect.Create<UIImage>(foregroundView.transform, "leaderImage");
            leaderImage.Sprite = Resources.Load<Sprite>(LeaderIcon);
            leaderImage.Size = new Vector2(LeaderIconSize, LeaderIconSize);
            
            mainRiderImage = UIRect.Create<UIImage>(foregroundView.transform, "mainRiderImage");
            mainRiderImage.Sprite = Resources.Load<Sprite>(RiderIcon);
            mainRiderImage.Size = new Vector2(RiderIconSize, RiderIconSize);
            mainRiderImage.Color = Colors.White;
            
            riderGapLabel = LabelFactory.Create(transform, 12, FontTypeFace.Monospaced);
            riderGapLabel.Size = new Vector2(100, 14);
            riderGapLabel.Alignment = TextAnchor.LowerLeft;
            
            riderSavingLabel = LabelFactory.Create(transform, 12, FontTypeFace.Monospaced);
            riderSavingLabel.Color = Colors.Yellow;
            riderSavingLabel.Size = new Vector2(60, 14);
            riderSavingLabel.Alignment = TextAnchor.LowerRight;

            // Moving the overlay to the last sibling draws it over the foreground. Raising the
            // leader icon keeps it above later children, and pins are inserted first so they stay
            // beneath it.
            leaderDisconnectedOverlay.SetAsLastSibling();
            leaderImage.SetAsLastSibling();
        }

        public override void UpdateMainRider(double gapSeconds, double savings)
        {
            PositionMainRider(gapSeconds);

            // A positive gap means behind the leader and a negative one ahead; the label shows the
            // absolute time plus the matching localized word.
            riderGapLabel.Text = TimeFormatter.Format(Math.Abs(gapSeconds), TimeFormat.Style15) + " " + (gapSeconds > 0 ? I18n.Training.Get("magnetViewBehind") : I18n.Training.Get("magnetViewAhead"));
            riderSavingLabel.Text = $"{savings:0} %";
        }

        public override void ShowLeaderDisconnectedOverlay(bool show)
        {
            base.ShowLeaderDisconnectedOverlay(show);
            foregroundView.Active = !show;
        }

        private void PositionMainRider(double lossInSeconds)
        {
            mainRiderImage.Layout(0, 0.5f, 0.5f, 0.5f, GetMainRiderPosition(lossInSeconds), 0, 0, 0);
        }

        /// <summary>
        /// Maps a gap to a bar position with the leader at 128: behind runs linearly down to 20 at
        /// MaxGapSeconds, ahead runs up to 180. With the default 20 s, 5 s behind gives 128 - 5.4 *
        /// 5 = 101 and 10 s ahead gives 128 + 2.6 * 10 = 154.
        /// </summary>
        private float GetMainRiderPosition(double gapSeconds)
        {
            if (gapSeconds > 0)
            {
                if (gapSeconds > MaxGapSeconds) gapSeconds = MaxGapSeconds;
                return  128F - 108F / MaxGapSeconds * (float) gapSeconds;
            }
            else
            {
                if (gapSeconds < -MaxGapSeconds) gapSeconds = -MaxGapSeconds;
                return 128F + 52F / MaxGapSeconds * (float) (-gapSeconds);
            }
        }

        /// <summary>
        /// A leaderDistance of 0 keeps the stored leader distance. An empty rider list destroys the
        /// current group pins and returns early.
        /// </summary>
        public void UpdateOtherRiders(List<IRouteRider> groupRideRiders, double mainRiderGapSeconds, double mainRiderDistance, double leaderDistance = 0)
        {
            if (groupRideRiders.Count == 0)
            {
                ClearGroups();
                return;
            }

            if (leaderDistance != 0)
            {
                leaderRouteDistance = leaderDistance;
            }

            // Turns MaxGapSeconds into route distance using the main rider's distance per second
            // of gap. Example: with the leader at 1000, the main rider at 900 and 10 s behind, and
            // MaxGapSeconds 20, the offset is 200 and the window is 800 to 1200.
            var mainRiderOffset = (leaderRouteDistance - mainRiderDistance) / mainRiderGapSeconds * MaxGapSeconds;
            var minDistance = leaderRouteDistance - mainRiderOffset;
            var maxDistance = leaderRouteDistance + mainRiderOffset;

            groupRideRiders = groupRideRiders.OrderBy(r => r.RouteDistance).ToList();
            // Only riders strictly inside the window are grouped.
            groupRideRiders = groupRideRiders.Where(r => r.RouteDistance > minDistance && r.RouteDistance < maxDistance).ToList();

            CreateOrUpdateGroups(groupRideRiders, minDistance, maxDistance);

            if (groups.Count == 0)
            {
                return;
            }

            // Pin opacity runs from 0.7 for the smallest group to 1.0 for the largest, so with
            // sizes 1 to 5 a group of 3 gets 0.85. If all sizes are equal, every pin gets full
            // opacity.
            var minGroupSize = groups.Where(g => g.Size > 0).Min(g => g.Size);
            var maxGroupSize = groups.Max(g => g.Size);

            foreach (var group in groups)
            {
                // fade pins based on group size
                if (maxGroupSize == minGroupSize)
                {
                    group.Pin.Alpha = 1f;
                }
                else
                {
                    group.Pin.Alpha = 0.7f + (group.Size - minGroupSize) / (float)(maxGroupSize - minGroupSize) * 0.3f;
                }

                // calculate pin positions based on either minDistance or leader distance
                if (group.RouteDistance < leaderRouteDistance)
                {
                    // Behind the leader, minDistance maps to 20 and the leader to 128, the same
                    // scale as the main rider icon. A group at 900 in the example window lands at
                    // 74, which is exactly where a rider 10 s behind is drawn.
                    group.Pin.Layout(0, 0.5f, 0.5f, 0.5f, (float)((group.RouteDistance - minDistance) / mainRiderOffset * 108 + 20), 0, 0, 0);
                }
                else
                {
                    // Ahead of the leader, distance maps from 128 up to 180 at maxDistance.
                    group.Pin.Layout(0, 0.5f, 0.5f, 0.5f, (float)((group.RouteDistance - leaderRouteDistance) / mainRiderOffset * 52 + 128), 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Splits the window from the top down into ten bands. The first three span two tenths each
        /// and the other seven 0.57 tenths, 9.99 tenths in all. In the 800 to 1200 example the
        /// bands are 80 wide down to 960, then 22.8 wide. A band with riders keeps the group bound
        /// to pin id i or makes a new one; an empty band frees its pin and drops its group.
        /// </summary>
        private void CreateOrUpdateGroups(List<IRouteRider> groupRideRiders, double minDistance, double maxDistance)
        {
            var usedGroups = new List<Group>();

            var partitionLength = (maxDistance - minDistance) / MaxDisplayedGroups;

            for (var i = 0; i < MaxDisplayedGroups; ++i)
            {
                var groupMaxDistance = maxDistance;
                var groupMinDistance = maxDistance - partitionLength * (i < 3 ? 2.0d : 0.57d);
                maxDistance -= partitionLength * (i < 3 ? 2.0d : 0.57d);
                
                var groupRiders = groupRideRiders.Where(r => 
                    r.RouteDistance > groupMinDistance && r.RouteDistance < groupMaxDistance).ToList();

                var existingGroup = groups.FirstOrDefault(g => g.Pin != null && g.Pin.GroupId == i);

                if (groupRiders.Count == 0)
                {
                    if (existingGroup != null)
                    {
                        FreePin(existingGroup.Pin);
                        usedGroups.Add(existingGroup);
                    }
                    
                    continue;
                }

                var currentGroup = existingGroup ?? CreateGroup();
                currentGroup.Pin = GetOrCreatePin(i);
                currentGroup.Size = groupRiders.Count;
                // The group's distance is the mean of its riders' distances, so the pin sits at
                // the cluster's centre.
                currentGroup.RouteDistance = groupRiders.Average(r => r.RouteDistance);
            }

            // Emptied groups leave the list here, and their pins stay in groupPins, hidden, for
            // reuse.
            usedGroups.ForEach(g => groups.Remove(g));

            usedGroups.Clear();
        }

        /// <summary>
        /// Returns the pin already bound to this band, else rebinds a freed pin, else creates a new
        /// gray rider icon. The new icon is placed first among the foreground's children so it
        /// draws beneath the leader and rider icons.
        /// </summary>
        private GroupPin GetOrCreatePin(int groupId)
        {
            var pin = groupPins.SingleOrDefault(p => p.GroupId == groupId);

            if (pin != null)
            {
                return pin;
            }

            pin = groupPins.FirstOrDefault(p => p.FreeToUse);
            if (pin != null)
            {
                pin.GroupId = groupId;
                return pin;
            }

            pin = UIRect.Create<GroupPin>(foregroundView.transform);
            pin.Size = new Vector2(RiderIconSize, RiderIconSize);
            pin.Sprite = Resources.Load<Sprite>(RiderIcon);
            pin.Color = Colors.Gray;
            pin.GroupId = groupId;
            pin.SetAsFirstSibling();

            groupPins.Add(pin);

            return pin;
        }

        /// <summary>
        /// Setting GroupId to -1 marks the pin free and deactivates it; it stays in groupPins for
        /// GetOrCreatePin to reuse.
        /// </summary>
        private void FreePin(GroupPin pin)
        {
            var pinIndex = groupPins.IndexOf(pin);

            if (pinIndex < 0)
            {
                return;
            }

            groupPins[pinIndex].GroupId = -1;
        }

        private Group CreateGroup()
        {
            var newGroup = new Group();
            groups.Add(newGroup);

            return newGroup;
        }

        /// <summary>
        /// Destroys the pins of the current groups and forgets them; freed pins not tied to a group
        /// remain in groupPins.
        /// </summary>
        private void ClearGroups()
        {
            foreach (var group in groups)
            {
                groupPins.Remove(group.Pin);
                Destroy(group.Pin.gameObject);
            }

            groups.Clear();
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            foregroundView.Size = new Vector2(ViewWidth, ForegroundHeight);
            foregroundView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            leaderImage.Layout(0, 0.5f, 0.5f, 0.5f, 128, 0, 0, 0);
            
            mainRiderImage.Layout(0, 0.5f, 0.5f, 0.5f, DefaultMaxGapSeconds, 0, 0, 0);
            
            riderGapLabel.Layout(0, 1, 0, 1, 15, 0, 0, 5);
            riderSavingLabel.Layout(1, 1, 1, 1, 0, 0, 15, 5);
        }
    }

    public class Group
    {
        public int Size { get; set; }
        public double RouteDistance { get; set; }
        public GroupPin Pin { get; set; }
    }

    /// <summary>
    /// Image for one group: a GroupId of -1 means free and hidden, and any non-negative id shows
    /// it.
    /// </summary>
    public class GroupPin: UIImage
    {
        private int groupId = -1;

        public bool FreeToUse => GroupId < 0;

        public int GroupId
        {
            get => groupId;
            set
            {
                groupId = value;
                Active = groupId >= 0;
            }
        }
    }
}
