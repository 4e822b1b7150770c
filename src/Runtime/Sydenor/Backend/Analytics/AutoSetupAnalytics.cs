/*
 * Records the outcome of the automatic device setup for analytics. Each public method hands one
 * fixed key and its value to the inherited AddOrOverwrite: the auto-start result, whether power,
 * cadence, heart-rate and resistance sources were found, and the source count. The two overrides
 * report the screen name and the inherited recordItems dictionary.
 */
namespace Sydenor.Backend.Analytics
{
    using System.Collections.Generic;

    public class AutoSetupAnalytics : ScreenAnalytics
    {
        public enum AutoStartType
        {
            Success,
            None,
            Fail,
            
        }

        public void AutoStart(AutoStartType autoStart)
        {
            AddOrOverwrite("AutoStart", autoStart);
        }
        public void Power(bool found)
        {
            AddOrOverwrite("Power", found);
        }
        public void Cadence(bool found)
        {
             AddOrOverwrite("Cadence", found);
        }
        public void HeartRate(bool found)
        {
             AddOrOverwrite("HeartRate", found);
        }
        public void Resistance(bool found)
        {
             AddOrOverwrite("Resistance",found);
        }

        public  void SourcesCount(int count)
        {
            AddOrOverwrite("SourcesCount", count);
        }

       

        /// <summary>
        /// Returns the inherited recordItems reference itself, not a copy.
        /// </summary>
        protected override Dictionary<string, object> GetParameters()
        {
            return this.recordItems;
        }

        protected override string GetScreenName()
        {
            return "AutoSetupScreen";
        }
    }
}
