/*
 * Desktop bike selection screen with a desktop title view and directional navigation between the
 * two bike buttons.
 */
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.BikeSelection
{
    public class BikeSelectionScreenDesktop : BikeSelectionScreenBase
    {
        protected UINavigation navigation;

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();

            navigation = this.AddComponent<UINavigation>();

            var road = navigation.Add(RoadBikeButton.ButtonComponent);
            var timeTrial = navigation.Add(TimeTrialBikeButton.ButtonComponent);

            // Left and Right from either button both lead to the other, so navigation wraps within
            // the pair; road is the default.
            road.Right(timeTrial).Left(timeTrial);
            timeTrial.Left(road).Right(road);

            navigation.Default = road;
            navigation.UpdateTopology();
        }
    }
}
