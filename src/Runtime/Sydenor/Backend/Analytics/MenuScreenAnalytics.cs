/*
 * Counts menu actions for analytics. Each of the seven methods passes a fixed name, identical to
 * the method name, to the inherited ClickCounter, and the overrides supply the screen name and the
 * inherited recordItems dictionary.
 */
namespace Sydenor.Backend.Analytics
{
    using System.Collections.Generic;

    public class MenuScreenAnalytics:ScreenAnalytics
    {
        /// <summary>
        /// Despite the Count suffix, no number is passed; the fixed name is the only thing that
        /// tells these records apart.
        /// </summary>
        public void SensorsCount()
        {
            this.ClickCounter("SensorsCount");
        }

        public void InRideSettngsCount()
        {
            this.ClickCounter("InRideSettngsCount");
        }

        public void VideoCount()
        {
            this.ClickCounter("VideoCount");
        }

        public void LastActivitesCount()
        {
            this.ClickCounter("LastActivitesCount");
        }

        public void AboutCount()
        {
            this.ClickCounter("AboutCount");
        }

        public void LogoutCount()
        {
            this.ClickCounter("LogoutCount");
        }

        public void ExitCount()
        {
            this.ClickCounter("ExitCount");
        }

        protected override Dictionary<string, object> GetParameters()
        {
            return this.recordItems;
        }

        protected override string GetScreenName()
        {
            return "MenuScreen";
        }
    }
}
