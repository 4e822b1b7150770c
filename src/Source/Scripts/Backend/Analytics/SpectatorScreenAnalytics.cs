/*
 * Collects analytics for the spectator screen. It counts view-change clicks and records the video
 * mode and the race and AR flags through the ScreenAnalytics helpers, then reports them under the
 * fixed screen name.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Analytics
{
    public class SpectatorScreenAnalytics : ScreenAnalytics
    {
        public void ViewChangeClick()
        {
            ClickCounter("ViewChangeClick");
        }

        public void Video(VideoUseType vtype)
        {
            AddOrOverwrite("Video", vtype);
        }

        public void Race(bool race)
        {
            AddOrOverwrite("Race", race);
        }

        public void AR(bool ar)
        {
            AddOrOverwrite("AR", ar);
        }


        #region implemented abstract members of ScreenAnalytics

        /// <summary>
        /// Returns the recordItems field itself, not a new dictionary, so the parameters are
        /// whatever the base helpers have stored there.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, object> GetParameters()
        {
            return recordItems;
        }

        protected override string GetScreenName()
        {
            return "SpectatorScreen";
        }


        #endregion
    }
}
