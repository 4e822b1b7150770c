/*
 * The mobile panel shows 4 rows at UI scale 1, 3 at 1.1 and 2 at 1.2 or 1.3; every other scale,
 * including 1.4 and 1.5, falls back to 4.
 */
namespace Sydenor.UI.Training.NearbyRiders
{
	public class NearbyRidersViewMobile : NearbyRidersViewBase
	{
		protected override int DefaultItemDisplayLimit => 4;

        public override int GetItemDisplayLimit(float globalScale)
        {
            if (globalScale == 1f)
            {
                return DefaultItemDisplayLimit;
            }
            if (globalScale == 1.1f)
            {
                return DefaultItemDisplayLimit - 1;
            }
            if (globalScale == 1.2f || globalScale == 1.3f)
            {
                return DefaultItemDisplayLimit - 2;
            }
            return DefaultItemDisplayLimit;
        }
    }
}
