/*
 * Draws the nearby-riders panel as a header, one RiderView row per rider and a footer, and the
 * NearbyRidersController added in Awake tells it what to show. Rows are keyed by rider id in
 * activeItems. Removed rows go to the recycledItems stack for reuse, up to the controller's
 * DisplayLimit, and are destroyed beyond that. AddOrUpdateRider records each row's order and flags
 * a relayout; LayoutChildren then places rows 44 units apart by that order and sizes the panel to
 * the rows shown. In spectator mode rows are clickable and the followed rider is marked with a
 * frame image found by name; otherwise its row turns blue.
 */
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.UI.Common;
using UnityEngine;
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Training.NearbyRiders
{
    public abstract class NearbyRidersViewBase : UIView
    {
        private const string HighlightFrameSprite = "Images/Backgrounds/frame";
        /// <summary>
        /// Used both to create the frame and to find it again with GameObject.Find, so the first
        /// object with this name anywhere in the scene is treated as the frame.
        /// </summary>
        private const string HighlightFrameName = "highlight";

        private const int DefaultWidth = 200;
        private const int HeaderHeight = 36;
        private const int FooterHeight = 18;

        private UILabel headerLabel;
        private UIView headerView;
        private UIView footerView;

        /// <summary>
        /// Rows keyed by rider id, holding only riders currently shown.
        /// </summary>
        private Dictionary<int, RiderView> activeItems = new Dictionary<int, RiderView>();
        /// <summary>
        /// Hidden rows waiting for reuse; RemoveRider keeps at most DisplayLimit of them.
        /// </summary>
        private Stack<RiderView> recycledItems = new Stack<RiderView>();

        /// <summary>
        /// Row count at UI scale 1; subclasses return fewer for larger scales.
        /// </summary>
        protected abstract int DefaultItemDisplayLimit { get; }
        public abstract int GetItemDisplayLimit(float globalScale);
        public NearbyRidersController Controller { get; protected set; }

        public RiderView CreateRiderView()
        {
            var riderView = Create<RiderView>(transform);

            // Only spectator mode makes rows clickable. The click reads the row's RiderId at click
            // time, so a recycled row reports whichever rider it shows then.
            if (Controller.SpectatorMode)
            {
                riderView.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
                {
                    Controller.RiderViewClickedAction?.Invoke(riderView.RiderId);
                });
            }

            return riderView;
        }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<NearbyRidersController>();
        }

        protected override void Start()
        {
            base.Start();
            // SpectatorMode is read here and whenever a row is created, so changing it later
            // updates neither this text nor existing rows.
            headerLabel.Text = Controller.SpectatorMode ? I18n.Training.Get("nearby") : I18n.Training.Get("nearbyYou");
        }

        protected override void Initialize()
        {
            base.Initialize();

            Width = DefaultWidth;

            headerView = Create<UIView>(transform, "headerView");
            headerView.Size = new Vector2(DefaultWidth, HeaderHeight);
            headerView.BackgroundColor = Colors.Black;
            headerView.CornerRadius = new Vector4(16, 16, 0, 0);

            headerLabel = LabelFactory.Create(headerView.transform, string.Empty);
            headerLabel.Color = Colors.White;

            footerView = Create<UIView>(transform, "footerView");
            footerView.Size = new Vector2(DefaultWidth, FooterHeight);
            footerView.BackgroundColor = Colors.Black50;
            footerView.CornerRadius = new Vector4(0, 0, 16, 16);
        }

        public void AddOrUpdateRider(int id, int order, string avatarUrl, Color riderColor, string riderName, double distanceDifference, double value, SydenorAttribute valueAttribute, bool followedRider, bool groupRideLeader)
        {
            RiderView riderView;

            // Avatar, color, name and leader flag are set only when an id first gets a row; later
            // calls for the same id change only the order and the values.
            if (!activeItems.TryGetValue(id, out riderView))
            {
                if (recycledItems.Count > 0)
                {
                    riderView = recycledItems.Pop();
                    riderView.Active = true;
                }
                else
                {
                    riderView = CreateRiderView(); // no more recycled items available -> create new one.
                }

                riderView.SetRiderItems(avatarUrl, riderColor, riderName, groupRideLeader);
                activeItems.Add(id, riderView);
            }

            if (followedRider)
            {
                // Later siblings draw on top in Unity UI, so the followed row draws above the
                // others.
                riderView.SetAsLastSibling();
            }

            riderView.UpdateOrder(order);

            riderView.UpdateValues(
                id, distanceDifference, value, valueAttribute, Controller.UnitSystem,
                Controller.PowerUnit, followedRider, groupRideLeader);

            if (followedRider)
            {
                HighlightFollowedRider(riderView);

                if (Controller.OnlineRaceMode)
                {
                    SetFollowedRiderRank(id, riderView);
                }
            }
            else
            {
                // Rows that are not followed show the avatar and hide the rank label on every
                // update.
                riderView.AvatarView.Active = true;
                riderView.RiderRankLabel.Active = false;
            }

            // Makes the next layout pass recompute the height and the row positions.
            NeedsLayoutChildren = true;
        }

        public void RemoveRider(int id)
        {
            if (activeItems.TryGetValue(id, out RiderView riderView))
            {
                activeItems.Remove(id);

                // A pooled row loses the spectator frame only when the frame sits directly under
                // it.
                if (recycledItems.Count < Controller.DisplayLimit)
                {
                    RemoveViewHighlight(riderView);
                    riderView.Active = false;
                    recycledItems.Push(riderView);
                }
                else
                {
                    Destroy(riderView.gameObject);
                }
            }
        }

        private void SetFollowedRiderRank(int riderId, RiderView view)
        {
            // Gives null when no rank function is set, and the rank label is then left unchanged.
            var rank = Controller.GetOnlineRaceRiderRankFunc?.Invoke(riderId, -1, GenderFilter.All);

            if (rank != null)
            {
                view.UpdateRank((int)rank);
            }
        }

        private void HighlightFollowedRider(RiderView view)
        {
            if (Controller.SpectatorMode)
            {
                var highlightObject = GetHighlightFrameGameObject();
                // An existing frame is reused and moved under this row. Size, sprite and centred
                // layout are set only when the frame is created, while its color is copied from
                // the avatar background on every call.
                var highlight = highlightObject == null ? Create<UIImage>(view.transform, HighlightFrameName) : highlightObject.GetComponent<UIImage>();

                if (highlightObject == null)
                {
                    highlight.Size = view.Size;
                    highlight.Sprite = Resources.Load<Sprite>(HighlightFrameSprite);
                    highlight.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
                }

                highlight.Color = view.AvatarView.BackgroundColor;
                highlight.Parent = view.transform;
            }
            else
            {
                view.BackgroundColor = Colors.Blue;
            }
        }

        private void RemoveViewHighlight(RiderView riderView)
        {
            if (!Controller.SpectatorMode)
            {
                return;
            }

            var highlight = GetHighlightFrameGameObject();

            if (highlight == null)
            {
                return;
            }

            // Destroys the frame only when its parent is this row.
            if (riderView.transform.Equals(highlight.transform.parent.transform))
            {
                Destroy(highlight);
            }
        }

        public GameObject GetHighlightFrameGameObject()
        {
            return GameObject.Find(HighlightFrameName);
        }

        public void Hide()
        {
            Active = false;
        }

        public void Show()
        {
            Active = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            int itemsCountLimit = Controller.DisplayLimit;
            // Example: a limit of 11 with 13 active rows gives 11 × 44 = 484, so the height is 36
            // + 18 + 484 = 538.
            var itemsHeight = Mathf.Min(itemsCountLimit, activeItems.Count) * 44;
            Height = HeaderHeight + FooterHeight + itemsHeight;

            headerLabel.Size = headerView.Size;
            headerLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            var offset = new Vector2(headerView.Position.x, headerView.Position.y + HeaderHeight);

            foreach (var riderView in activeItems.Values)
            {
                var order = riderView.Order;
                // Rows ordered below -1 or above limit + 1 are skipped and keep their last
                // position and scale.
                if (order < -1 || order > itemsCountLimit + 1)
                {
                    continue;
                }

                // Rows at or past the limit sit at their slot with a y scale of 1 - (order - limit
                // + 1), floored at 0; with a limit of 11, order 11 gives 0, so the row collapses.
                if (order > itemsCountLimit - 1)
                {
                    riderView.Position = offset + new Vector2(0, 44 * order);
                    riderView.Scale = new Vector3(1, Mathf.Max(1 - (order - itemsCountLimit + 1), 0), 1);
                }
                else if (order >= 0)
                {
                    riderView.Position = offset + new Vector2(0, 44 * order);
                    riderView.Scale = Vector3.one;
                }
                else
                {
                    // Negative orders sit at the first slot with a y scale of order + 1, floored
                    // at 0, so order -1 gives 0.
                    riderView.Position = offset + new Vector2(0, 0);
                    riderView.Scale = new Vector3(1, Mathf.Max(order + 1, 0), 1);
                }
            }

            // The footer goes right after the item area and uses the clamped item height, not the
            // number of active rows.
            footerView.Position = new Vector2(0, offset.y + itemsHeight);
        }
    }
}
