/*
 * Maps a WorkoutType onto its scale maximum, unit formatter and gradient color. It also converts
 * between watts and the type's own units: plain watts, watts per kilogram, or percent of FTP.
 * Slope has a maximum and a formatter, but both conversion methods throw for it.
 */
using System;
using Sydenor.UI;
using Sydenor.Utils;

namespace Sydenor.Backend.Workout
{
    public static class WorkoutHelper
    {
        /// <summary>
        /// Gives the top of the value scale that GetIntervalColor normalises against. Types not
        /// listed give 0.
        /// </summary>
        public static float GetMaximumIntervalValue(WorkoutType workoutType)
        {
            switch (workoutType)
            {
                case WorkoutType.Power:
                    return 1100;

                case WorkoutType.PowerWeight:
                    return 12;

                case WorkoutType.FTP:
                    return 200;

                case WorkoutType.Slope:
                    return 20;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Extension method on WorkoutType. Types without a formatter give null, so callers have to
        /// handle that case.
        /// </summary>
        public static PeldaRia.Utils.Formatters.UnitFormatter GetUnitFormatter(this WorkoutType workoutType)
        {
            switch (workoutType)
            {
                case WorkoutType.Power:
                    return Units.WattsFormatter;

                case WorkoutType.PowerWeight:
                    return Units.WattKgFormatter;

                case WorkoutType.FTP:
                    return Units.FtpFormatter;

                case WorkoutType.Slope:
                    return Units.SlopeFormatter;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Power passes through unchanged. 250 W with a weight of 70 gives about 3.57, and 250 W
        /// with an FTP of 200 gives 125. A weight or FTP of zero throws instead of dividing, and
        /// every other type throws too.
        /// </summary>
        public static double ConvertWattsToWorkoutUnits(double power, WorkoutType workoutType, double weight = 0, double ftp = 0)
        {
            switch (workoutType)
            {
                case WorkoutType.Power:
                    return power;

                case WorkoutType.PowerWeight:
                    if (weight == 0)
                    {
                        throw new ArgumentOutOfRangeException("weight");
                    }
                    return power / weight;

                case WorkoutType.FTP:
                    if (ftp == 0)
                    {
                        throw new ArgumentOutOfRangeException("ftp");
                    }
                    return 100.0 * (power / ftp);

                default:
                    throw new ArgumentOutOfRangeException("workoutType");
            }
        }

        /// <summary>
        /// The inverse of ConvertWattsToWorkoutUnits, with the same zero checks and the same
        /// rejected types. For example, 125 with an FTP of 200 gives 250 W.
        /// </summary>
        public static double ConvertWorkoutUnitsToWatts(double value, WorkoutType workoutType, double weight = 0, double ftp = 0)
        {
            switch (workoutType)
            {
                case WorkoutType.Power:
                    return value;

                case WorkoutType.PowerWeight:
                    if (weight == 0)
                    {
                        throw new ArgumentOutOfRangeException("weight");
                    }
                    return value * weight;

                case WorkoutType.FTP:
                    if (ftp == 0)
                    {
                        throw new ArgumentOutOfRangeException("ftp");
                    }
                    return (value * ftp) / 100d;

                default:
                    throw new ArgumentOutOfRangeException("workoutType");
            }
        }

        public static UnityEngine.Color GetIntervalColor(double value, WorkoutType workoutType)
        {
            float maximum = GetMaximumIntervalValue(workoutType);
            // The value is scaled against the type's maximum and clamped to the range 0 to 1. For
            // Power, 300 gives about 0.27, and anything from 1100 up maps to 1.
            float ratio = UnityEngine.Mathf.Clamp01((float)value / maximum);

            // The ratio chooses a position along the PowerGradient colors, which are placed at
            // PowerGradientLocations.
            var color = PeldaRia.Utils.Drawing.Graphics2DUtils.GetLinearGradientColor(Colors.Workouts.PowerGradient, Colors.Workouts.PowerGradientLocations, ratio);
            return color;
        }
    }
}
