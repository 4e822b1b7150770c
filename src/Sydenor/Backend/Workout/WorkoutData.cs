/*
 * Workout record returned by the workout API operations and carried in the refreshed messages,
 * holding the author, description, interval and instruction lists, certification, numeric summary
 * values, a rating with its count, media URLs, favourite state and a recommended route id.
 */
using System.Collections.Generic;
using Sydenor.Backend.Category;

namespace Sydenor.Backend.Workout
{
    public class WorkoutData : CategoryItemDataBase
    {
        public string Name;
        public string AuthorName;
        public int AuthorUserId;
        public string Description;
        public WorkoutType Type;
        public List<WorkoutIntervalData> Intervals;
        public List<WorkoutInstructionData> Instructions;
        public WorkoutCertification Certification;
        public float Tss;
        public float If;
        public float Duration;
        public int Rating;
        public int RatingCount;
        public string VideoPreviewUrl;
        public string VideoUrl;
        public bool IsFavourite;
        public string PromoPictureUrl;
        public int RecommendedRouteId;
    }
}
