/*
 * Turns decoded JSON, given as string-keyed dictionaries for objects and enumerables of objects
 * for arrays, into WorkoutData, WorkoutIntervalData, WorkoutInstructionData and WorkoutEffortData.
 * The public list methods pass an array to JsonConvertor.ParseList along with a parser for one
 * element. ParseWorkout reads its nested "segments" and "instructions" arrays through the private
 * list parsers, and maps two string fields onto enums with fallback values. Nothing is stored
 * between calls.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Workout
{
    public static class WorkoutDataFactory
    {
        /// <summary>
        /// ParseWorkout is used as the element parser, and the result comes back as a read-only
        /// list.
        /// </summary>
        public static IReadOnlyList<WorkoutData> ParseWorkoutList(IEnumerable<object> json)
        {
            return JsonConvertor.ParseList(json, ParseWorkout);
        }

        /// <summary>
        /// Each property is read by its lowercase JSON key. Some keys differ from the property they
        /// fill: "intervaltypeid" fills Type, "segments" fills Intervals, "preview" fills
        /// VideoPreviewUrl and "ratingscount" fills RatingCount.
        /// </summary>
        public static WorkoutData ParseWorkout(IDictionary<string, object> json)
        {
            // LastRefreshed is not read from the JSON. It is set to DateTimeUtils.Now, so it
            // records when this copy was parsed. Categories is an array of ints, with each element
            // converted by JsonConvertor.ParseInt.
            WorkoutData workout = new WorkoutData
                                  {
                                         Id = JsonConvertor.GetInt(json, "id", 0),
                                         LastRefreshed = DateTimeUtils.Now,
                                         Name = JsonConvertor.GetString(json, "name"),
                                         AuthorName = JsonConvertor.GetString(json, "authorname"),
                                         AuthorUserId = JsonConvertor.GetInt(json, "authorid"),
                                         Description = JsonConvertor.GetString(json, "description"),
                                         Type = ParseWorkoutType(JsonConvertor.GetString(json, "intervaltypeid")),
                                         Intervals = ParseWorkoutIntervaltList(JsonConvertor.GetJsonArray(json, "segments")),
                                         Instructions = ParseWorkoutInstructionList(JsonConvertor.GetJsonArray(json, "instructions")),
                                         Certification = ParseWorkoutCertification(JsonConvertor.GetString(json, "certification")),
                                         Tss = JsonConvertor.GetFloat(json, "tss"),
                                         If = JsonConvertor.GetFloat(json, "if"),
                                         Duration = JsonConvertor.GetFloat(json, "duration"),
                                         Rating = JsonConvertor.GetInt(json, "rating"),
                                         RatingCount = JsonConvertor.GetInt(json, "ratingscount"),
                                         VideoPreviewUrl = JsonConvertor.GetString(json, "preview"),
                                         VideoUrl = JsonConvertor.GetString(json, "videourl"),
                                         IsFavourite = JsonConvertor.GetBool(json, "isfavourite"),
                                         PromoPictureUrl = JsonConvertor.GetString(json, "promo_picture_url"),
                                         Categories = JsonConvertor.ParseList<object, int>(JsonConvertor.GetJsonArray(json,"categories"), JsonConvertor.ParseInt),
                                         RecommendedRouteId = JsonConvertor.GetInt(json, "recommendedrouteid")
                                  };
            return workout;
        }


        /// <summary>
        /// Used only for the workout's "segments" array, whose elements become WorkoutIntervalData.
        /// </summary>
        private static List<WorkoutIntervalData> ParseWorkoutIntervaltList(IEnumerable<object> json)
        {
            return JsonConvertor.ParseList(json, ParseWorkoutInterval);
        }

        private static List<WorkoutInstructionData> ParseWorkoutInstructionList(IEnumerable<object> json)
        {
            return JsonConvertor.ParseList(json, ParseWorkoutInstruction);
        }

        /// <summary>
        /// The JSON keys "value" and "value2" become PrimaryValue and SecondaryValue. What these
        /// values mean depends on the parent workout's Type.
        /// </summary>
        private static WorkoutIntervalData ParseWorkoutInterval(IDictionary<string, object> json)
        {
            WorkoutIntervalData data = new WorkoutIntervalData
                                       {
                                              Id = JsonConvertor.GetInt(json, "id", 0),
                                              Duration = JsonConvertor.GetFloat(json, "duration"),
                                              PrimaryValue = JsonConvertor.GetFloat(json, "value"),
                                              SecondaryValue = JsonConvertor.GetFloat(json, "value2"),
                                              Text = JsonConvertor.GetString(json, "text"),
                                              MediaTime = JsonConvertor.GetInt(json, "mediatime"),
                                              Order = JsonConvertor.GetInt(json, "order")
                                       };
            return data;
        }

        /// <summary>
        /// In each instruction, "timefromstart" gives its position in the workout and "showtime"
        /// fills ShowTimeDuration.
        /// </summary>
        private static WorkoutInstructionData ParseWorkoutInstruction(IDictionary<string, object> json)
        {
            WorkoutInstructionData data = new WorkoutInstructionData
                                          {
                                                 Id = JsonConvertor.GetInt(json, "id", 0),
                                                 TimeFromStart = JsonConvertor.GetFloat(json, "timefromstart"),
                                                 ShowTimeDuration = JsonConvertor.GetFloat(json, "showtime"),
                                                 Text = JsonConvertor.GetString(json, "text")
                                          };
            return data;
        }


        /// <summary>
        /// Public entry point for effort arrays. Unlike ParseWorkoutList, it returns a mutable
        /// List.
        /// </summary>
        public static List<WorkoutEffortData> ParseWorkoutEffortList(IEnumerable<object> json)
        {
            return JsonConvertor.ParseList(json, ParseWorkoutEffort);
        }

        /// <summary>
        /// Here "duration" is read as an int number of seconds and wrapped in a TimeSpan, so 3600
        /// becomes one hour. In contrast, WorkoutData.Duration stays a float. The date is read as
        /// UTC.
        /// </summary>
        private static WorkoutEffortData ParseWorkoutEffort(IDictionary<string, object> json)
        {
            WorkoutEffortData data = new WorkoutEffortData
                                     {
                                            Id = JsonConvertor.GetInt(json, "id", 0),
                                            Date = JsonConvertor.GetDateTimeUtc(json, "date"),
                                            Duration = System.TimeSpan.FromSeconds(JsonConvertor.GetInt(json, "duration")),
                                            Tss = JsonConvertor.GetFloat(json, "tss"),
                                            If = JsonConvertor.GetFloat(json, "if"),
                                     };
            return data;
        }

        /// <summary>
        /// A string that TryConvert cannot map gives WorkoutType.All instead of failing the whole
        /// parse. This call passes false as the third argument, while the certification parser
        /// passes true.
        /// </summary>
        private static WorkoutType ParseWorkoutType(string str)
        {
            WorkoutType workoutType;
            if (!EnumUtils<WorkoutType>.TryConvert(str, out workoutType, false))
            {
                return WorkoutType.All;
            }
            return workoutType;
        }

        /// <summary>
        /// A certification string that cannot be converted falls back to WorkoutCertification.New.
        /// </summary>
        private static WorkoutCertification ParseWorkoutCertification(string str)
        {
            WorkoutCertification workoutCertification;
            if (!EnumUtils<WorkoutCertification>.TryConvert(str, out workoutCertification, true))
            {
                return WorkoutCertification.New;
            }
            return workoutCertification;
        }
    }
}
