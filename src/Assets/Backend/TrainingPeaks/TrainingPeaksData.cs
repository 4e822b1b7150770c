/*
 * Holds one TrainingPeaks entry (completion flag, optional FTP value and attached workout) and
 * builds lists of them from parsed JSON. The list parser hands each element to
 * TryParseTrainingPeakData through JsonConvertor.ParseList; a null or empty object gives null.
 * Non-empty objects are read field by field, with the nested "interval" object parsed as a
 * workout.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
    public class TrainingPeaksData : BaseData
    {
        public bool Completed { get; set; }
        public int? Ftp_tp { get; set; }
        public WorkoutData Workout { get; set; }
    }

    public static class TrainingPeaksDataFactory
    {
        public static IReadOnlyList<TrainingPeaksData> ParseTrainingPeakDataList(IEnumerable<object> json)
        {
            // A null array yields a null list, not an empty one, so callers must check for null.
            if (json == null)
                return null;
            return JsonConvertor.ParseList(json, TryParseTrainingPeakData);
        }

        public static TrainingPeaksData TryParseTrainingPeakData(IDictionary<string, object> json)
        {
            // Both a null object and one with no keys map to null instead of an entry.
            if (json != null && json.Count > 0)
            {
                return ParseIntervalTpData(json);
            }
            return null;
        }

        private static TrainingPeaksData ParseIntervalTpData(IDictionary<string, object> json)
        {
            TrainingPeaksData data = new TrainingPeaksData
            {
                Id = JsonConvertor.GetInt(json, "id"),
                Completed = JsonConvertor.GetBool(json, "completed"),

                Ftp_tp = JsonConvertor.GetIntNullable(json, "ftp_tp"),
                Workout = WorkoutDataFactory.ParseWorkout(JsonConvertor.GetJsonObject(json, "interval")),
            };

            return data;
        }
    }
}
