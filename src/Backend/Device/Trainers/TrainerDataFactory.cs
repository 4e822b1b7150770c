/*
 * Maps a JSON array of trainer objects to TrainerData records, one per element, by reading each
 * object's fields by key.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Device.Trainers
{
    public static class TrainerDataFactory
    {
        public static IReadOnlyList<TrainerData> ParseTrainerList(IEnumerable<object> json)
        {
            // A null array yields null rather than an empty list, so callers must handle both.
            return json?.ParseList(ParseTrainer);
        }

        private static TrainerData ParseTrainer(IDictionary<string, object> json)
        {
            return new TrainerData
            {
                TrainerId = json.GetInt("id"),
                Name = json.GetString("name"),
                PowerCurve = JsonConvertor.ParseList<object, double>(json.GetJsonArray("powercurve"), JsonConvertor.ParseDouble).ToArray(),
                ResistanceLevel = json.GetString("resistancelevel"),
                Class = json.GetString("trainerclass"),
                Brand = json.GetString("brand"),
                IsFeatured = json.GetBool("featured")
            };
        }
    }
}
