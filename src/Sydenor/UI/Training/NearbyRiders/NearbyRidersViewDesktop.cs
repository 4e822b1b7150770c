/*
 * The desktop panel shows up to 9 rows at UI scale 1 and fewer as the scale grows: 7, 6, 5, 4 and
 * 3 for 1.1 to 1.5. Scales are compared as exact floats, and any other value gets the default 9.
 */
namespace Sydenor.UI.Training.NearbyRiders
{
	public class NearbyRidersViewDesktop : NearbyRidersViewBase
	{
		protected override int DefaultItemDisplayLimit => 9;

        /// <summary>
        /// The controller adds 2 to this when neither spectator mode nor altitude detail is on.
        /// </summary>
        public override int GetItemDisplayLimit(float globalScale)
		{
            if (globalScale == 1)
            {
                return DefaultItemDisplayLimit;
            }
            if (globalScale == 1.1f)
            {
                return DefaultItemDisplayLimit - 2;
            }
            if (globalScale == 1.2f)
            {
                return DefaultItemDisplayLimit - 3;
            }
            if (globalScale == 1.3f)
            {
                return DefaultItemDisplayLimit - 4;
            }
            if (globalScale == 1.4f)
            {
                return DefaultItemDisplayLimit - 5;
            }
            if (globalScale == 1.5f)
            {
                return DefaultItemDisplayLimit - 6;
            }

            return DefaultItemDisplayLimit;
        }
    }
}
