/*
 * Mutable data holder for a classic trainer, with no behaviour: name, resistance level and brand
 * as strings, a tire size, and trainer data that may be null.
 */
#nullable enable

using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;
using Sydenor.UI.Device.TireSize;

namespace Sydenor.Backend.Device.ClassicTrainers
{
    public class ClassicTrainerHelper
    {
        public string Name;
        public string ResistanceLevel;
        public string Brand;
        public TireSize TireSize;
        public TrainerData? TrainerData;
    }
}
