using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Utils;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Training.Splits
{
    /// <summary>
    /// Fills the <see cref="SplitResultsView"/> with the split ahead of the rider: the leading results and the
    /// place the rider would take at the current time, or the rider's own result once passed.
    /// </summary>
    public class SplitResultsViewController : ViewController
    {
        private const int LeadersCount = 3;

        private SplitResultsView view;
        private IUserManager userManager;

        private RouteDetailSplitData shownSplit;
        private bool splitPassed;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<SplitResultsView>();
            userManager = IoC.Get<IUserManager>();
        }

        /// <param name="forceCreate">The rider has just passed the split: shows the rider's result at it.</param>
        /// <param name="onlineRaceMode">Results of an online race: the names are the long ones.</param>
        public void UpdateSplit(RouteDetailSplitData split, List<UserSplitResultData> results, IRouteRider rider,
            double trainingTime, bool forceCreate, bool onlineRaceMode)
        {
            if (split == null)
            {
                return;
            }

            if (!forceCreate && split.Equals(shownSplit) && splitPassed)
            {
                return;
            }

            if (!split.Equals(shownSplit) || forceCreate)
            {
                shownSplit = split;
                splitPassed = forceCreate;
            }

            double distanceToSplit = Math.Max(0, split.Distance - rider.RouteDistance);
            view.SetTitle(split.Name, splitPassed ? string.Empty : Units.FormatDistance(distanceToSplit, userManager.GetUser().UnitSystem));

            var sorted = results?.OrderBy(r => r.Time).ToList() ?? new List<UserSplitResultData>();
            int riderRank = SplitsHelper.GetSplitRank(trainingTime, sorted);

            var rows = new List<(string position, string name, string time, bool highlighted)>();
            foreach (var result in sorted.Take(Math.Min(LeadersCount, riderRank - 1)))
            {
                string name = onlineRaceMode ? result.NameLong : result.NameShort;
                string position = (result.Position > 0 ? result.Position : rows.Count + 1).ToString();
                rows.Add((position, name ?? string.Empty, TimeFormatter.Format(result.Time.TotalSeconds, TimeFormat.Style1), false));
            }

            string riderTime = TimeFormatter.Format(trainingTime, TimeFormat.Style1);
            if (sorted.Count > 0 && riderRank > 1)
            {
                riderTime = TimeFormatter.Format(trainingTime - sorted[0].Time.TotalSeconds, TimeFormat.Style12);
            }

            rows.Add((riderRank.ToString(), onlineRaceMode ? rider.NameLong : rider.NameShort, riderTime, true));
            view.SetRows(rows);
        }
    }
}
