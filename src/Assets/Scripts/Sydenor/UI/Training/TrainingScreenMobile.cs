/*
 * Mobile form of the training screen. It supplies the mobile view variants and a simple magnet
 * view, hides the charts and nearby riders while statistics are displayed, and sizes the menu and
 * pause buttons as 66-pixel round buttons. Initialize also starts a coroutine that repeats the
 * layout one frame later.
 */
using System.Collections;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Statistics;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public class TrainingScreenMobile : TrainingScreenBase
    {
        protected override NearbyRidersViewBase CreateNearbyRidersView()
        {
            return UIRect.Create<NearbyRidersViewMobile>(transform);
        }

        protected override StatisticsViewBase CreateStatisticsView()
        {
            return UIRect.Create<StatisticsViewMobile>(transform);
        }

        protected override RidersViewBase CreateRidersView()
        {
            return UIRect.Create<RidersViewMobile>(transform);
        }

        protected override MagnetViewBase CreateMagnetView()
        {
            return UIRect.Create<SimpleMagnetView>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();
            // iOS left safe area frame below screen bounds for 1 frame only.
            // Next frame the Left is being correct calculated.
            StartCoroutine(LayoutInNextFrame());
        }

        private IEnumerator LayoutInNextFrame()
        {
            // Yielding null in a Unity coroutine resumes on the next frame, so this second layout
            // pass sees the corrected left edge.
            yield return null;
            LayoutChildren();
        }

        protected override void UpdateViewsVisibility()
        {
            // While statistics are displayed, every other panel is hidden and SetSize gets true
            // above UI scale 1.2. Otherwise nearby riders show only below 1.4, so at exactly 1.4
            // they stay hidden.
            if (Controller.StatisticsController.StatisticsDisplayed)
            {
                Controller.AltitudeChartController.SetVisibility(false);
                Controller.DetailAltitudeChartController.SetVisibility(false);
                Controller.NearbyRidersController.SetVisibility(false); 
                Controller.StatisticsController.SetSize(Controller.UIScale > 1.2f);
            }
            else
            {
                Controller.AltitudeChartController.SetVisibility(true);
                Controller.DetailAltitudeChartController.SetVisibility(ShowDetailAltitudeChart);
                Controller.NearbyRidersController.SetVisibility(ShowNearbyRidersList && Controller.UIScale < 1.4f);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // This is reapplied on every layout pass so the dialogs stay drawn above the other
            // children.
            dialogsView.SetAsLastSibling();
            menuButton.Size = new Vector2(66, 66);
            // The radius is half the 66 width, which is 33.
            menuButton.SetCornerRadius(menuButton.Width / 2);
            menuButton.Image.Size = new Vector2(30, 24);
            pauseButton.Size = new Vector2(66, 66);
            pauseButton.SetCornerRadius(pauseButton.Width / 2);
            pauseButton.Image.Size = new Vector2(24, 27);
        }
    }
}
