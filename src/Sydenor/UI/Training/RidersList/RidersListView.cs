/*
 * Riders list control. Awake builds a RidersListDataSource from the current user's unit system and
 * selected sport profile. It passes the view itself so rows can read ranks, the followed rider and
 * the screen scale. Callers inject the rank, gender-filter, scale and click callbacks through the
 * properties, and row clicks are forwarded as rider ids.
 */
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;
using System;
using UnityEngine.Events;

namespace Sydenor.UI.Training.RidersList
{
    public class RidersListView : UIListView
    {
        /// <summary>
        /// -1 means no rider is followed.
        /// </summary>
        public int FollowedRiderId { get; set; } = -1;

        public Func<int, int, GenderFilter, int> GetRiderRankFunc { get; set; }

        public Action<int> RiderClickedAction { get; set; }

        public Func<GenderFilter> GetGenderFilterFunc { get; set; }

        public Func<float> GetScreenScaleFunc { get; set; }

        protected override void Awake()
        {
            base.Awake();

            DataSource = new RidersListDataSource(IoC.Get<IUserManager>().GetUser().UnitSystem, IoC.Get<IUserManager>().GetSettings().SelectedSportProfile, this);
        }

        protected override void Initialize()
        {
            base.Initialize();

            OnItemSelected.AddListener(ItemSelected);

            SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(this);
        }

        public int GetRiderRank(int riderId, int userId)
        {
            // Without a rank function every rider shows rank 0; without a gender-filter function,
            // All is used.
            if (GetRiderRankFunc == null) return 0;
            return GetRiderRankFunc(riderId, userId, GetGenderFilterFunc?.Invoke() ?? GenderFilter.All);
        }

        private void ItemSelected(int section, int row)
        {
            var item = (DataSource as RidersListDataSource).Data[row];

            // Only riders with an id who haven't finished (FinishTime still double.MinValue)
            // trigger the click action.
            if (item.RiderId >= 0 && item.FinishTime == double.MinValue)
            {
                RiderClickedAction?.Invoke(item.RiderId);
            }
        }

        protected override void OnDestroy()
        {
            OnItemSelected.RemoveListener(ItemSelected);
        }
    }
}
