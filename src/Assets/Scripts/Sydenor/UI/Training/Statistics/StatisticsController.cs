/*
 * Refreshes the tiles of a StatisticsViewBase from a RealRider, at most once per UpdateInterval.
 * UpdateStatistics fills tiles in order by index, and the view's GetTile creates any tile that is
 * missing. For cycling it fills power, normalized power and TSS/IF; for other sports it fills
 * speed; then every sport gets heart rate, cadence and work. Values come from the rider's sample
 * buffers (average and maximum) or from rider totals. A missing, NaN or infinite value is shown as
 * "N/A".
 */
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Utils;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Formatters;
using System;

namespace Sydenor.UI.Training.Statistics
{
    /// <summary>
    /// Fills the <see cref="StatisticsViewBase"/> with the statistics of the rider's ride so far: power, normalized
    /// power, training stress, heart rate, cadence (steps) and work, once a second.
    /// </summary>
    public class StatisticsController : ViewController
    {
        /// <summary>
        /// Filled with the tile key; for example, "power" gives "Images/Statistics/power".
        /// </summary>
        private const string TileBackgroundPathFormat = "Images/Statistics/{0}";
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(1);

        private StatisticsViewBase view;
        private IUserManager userManager;
        /// <summary>
        /// MinValue marks that no update has run yet, so the first call is never throttled.
        /// </summary>
        private TimeSpan lastUpdate = TimeSpan.MinValue;

        public bool StatisticsDisplayed => view.Active;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<StatisticsViewBase>();
            userManager = IoC.Get<IUserManager>();
        }

        public void SetSize(bool large)
        {
            view.SetLarge(large);
        }

        public void UpdateStatistics(RealRider rider)
        {
            // && binds tighter than ||, so a null rider always returns; otherwise the call returns
            // only when the last update was less than UpdateInterval ago.
            if (rider == null || lastUpdate != TimeSpan.MinValue && Clock.Since(lastUpdate) < UpdateInterval)
            {
                return;
            }

            lastUpdate = Clock.Now;

            // Tile order depends on the sport: cycling uses indices 0 to 5, and other sports use 0
            // to 3 (speed, heart rate, cadence, work).
            int index = 0;
            if (rider.Sport == SportProfile.Cycling)
            {
                SetTile(index++, "power", I18n.Training.Get("statisticsPowerTitle"),
                    Value(rider, SydenorAttribute.Power, b => b.Average, Units.FormatPowerValue), "W",
                    Value(rider, SydenorAttribute.Power, b => b.Maximum, Units.FormatPowerValue));
                SetTile(index++, "normalized-power", I18n.Training.Get("statisticsNormalizedPowerTitle"),
                    Format(rider.NormalizedPower, Units.FormatPowerValue), "W");
                // The TSS tile has no unit and shows IF as its secondary value, so it uses the
                // full overload with its own labels instead of the average and maximum labels.
                SetTile(index++, "tss", I18n.Training.Get("statisticsTssTitle"),
                    Format(rider.TrainingStressScore, v => v.ToString("0")), null,
                    Format(rider.IntensityFactor, v => v.ToString("0.00")), I18n.Training.Get("statisticsTssLabel"),
                    I18n.Training.Get("statisticsIfLabel"));
            }
            else
            {
                SetTile(index++, "speed", I18n.Training.Get("statisticsSpeedTitle"),
                    Value(rider, SydenorAttribute.Speed, b => b.Average, v => Units.FormatSpeedValue(v, userManager.GetUser().UnitSystem)), null,
                    Value(rider, SydenorAttribute.Speed, b => b.Maximum, v => Units.FormatSpeedValue(v, userManager.GetUser().UnitSystem)));
            }

            SetTile(index++, "heart-rate", I18n.Training.Get("statisticsHeartRateTitle"),
                Value(rider, SydenorAttribute.HeartRate, b => b.Average, Units.FormatHeartRateValue), "BPM",
                Value(rider, SydenorAttribute.HeartRate, b => b.Maximum, Units.FormatHeartRateValue));
            SetTile(index++, "cadence", I18n.Training.Get("statisticsCadenceTitle"),
                Value(rider, SydenorAttribute.Cadence, b => b.Average, Units.FormatCadenceValue),
                rider.Sport == SportProfile.Cycling ? "RPM" : "SPM",
                Value(rider, SydenorAttribute.Cadence, b => b.Maximum, Units.FormatCadenceValue));
            // Work is divided by 1000 for the kJ label, so 250000 shows as "250"; index is not
            // incremented because this is the last tile.
            SetTile(index, "work", I18n.Training.Get("statisticsWorkTitle"),
                Format(rider.Work / 1000, v => v.ToString("0")), "kJ");
        }

        private void SetTile(int index, string background, string title, string mainValue, string units,
            string maxValue = null)
        {
            // When a secondary value is given, it is labelled as the maximum and the main value as
            // the average; without one, neither label is set.
            SetTile(index, background, title, mainValue, units, maxValue,
                maxValue == null ? null : I18n.Training.Get("statisticsAverageLabel"),
                maxValue == null ? null : I18n.Training.Get("statisticsMaximumLabel"));
        }

        private void SetTile(int index, string background, string title, string mainValue, string units,
            string secondaryValue, string mainValueTitle, string secondaryValueTitle)
        {
            // Units longer than two characters (BPM, RPM, SPM) get a wide badge; W, kJ and a null
            // unit get the normal one.
            view.GetTile(index).Set(string.Format(TileBackgroundPathFormat, background), title, mainValue, units,
                units != null && units.Length > 2 ? StatisticView.BadgeSize.Wide : StatisticView.BadgeSize.Normal,
                secondaryValue, mainValueTitle, secondaryValueTitle);
        }

        private static string Value(RealRider rider, SydenorAttribute attribute,
            Func<ActivityValuesBuffer, double> valueFunc, Func<double, string> format)
        {
            // An attribute with no buffer, or with no valid samples yet, shows N/A instead of the
            // buffer's average or maximum.
            if (!rider.SamplesBuffers.TryGetValue(attribute, out var buffer) || buffer.ValidCount == 0)
            {
                return "N/A";
            }

            return Format(valueFunc(buffer), format);
        }

        private static string Format(double value, Func<double, string> format)
        {
            return double.IsNaN(value) || double.IsInfinity(value) ? "N/A" : format(value);
        }
    }
}
