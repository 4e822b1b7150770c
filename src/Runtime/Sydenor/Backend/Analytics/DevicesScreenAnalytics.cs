/*
 * Counts which source type the user clicks on the devices screen. Each of the five methods passes
 * its own fixed name to the inherited ClickCounter, and the overrides supply the screen name and,
 * as the parameters, the inherited recordItems dictionary.
 */
namespace Sydenor.Backend.Analytics
{
    using System.Collections.Generic;

    public class DevicesScreenAnalytics : ScreenAnalytics
    {
        public void PowerSourceClick()
        {
            this.ClickCounter("PowerSourceClick");
        }

        public void CadenceSourceClick()
        {
            this.ClickCounter("CadenceSourceClick");
        }

        public void HeartRateSourceClick()
        {
            this.ClickCounter("HeartRateSourceClick");
        }

        public void ControllableSourceClick()
        {
            this.ClickCounter("ControllableSourceClick");
        }

        public void SpeedSourceClick()
        {
            this.ClickCounter("SpeedSourceClick");
        }


        protected override Dictionary<string, object> GetParameters()
        {
            return this.recordItems;
        }

        protected override string GetScreenName()
        {
            return "DevicesScreen";
        }
    }
}
