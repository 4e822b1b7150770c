/*
 * Input bundle for the effort plot: raw power samples, skip spans, and the FTP and weight used for
 * unit conversion.
 */
using System.Collections.Generic;
using Sydenor.Backend.Workout;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutEffortPlotData 
    {
        public List<double> PowerSamples;
        public List<WorkoutIntervalSkip> Skips;
        public double Ftp;
        public double Weight;
    }
}
