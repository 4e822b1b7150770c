/*
 * Trainer record filled from the trainers API response and saved and loaded as a list through
 * TrainerDao.
 */
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Device.Trainers
{
    public class TrainerData : BaseData
    {
        public int TrainerId;
        public string Name;
        public double[] PowerCurve;
        public string ResistanceLevel;
        public string Class;
        public string Brand;
        public bool IsFeatured;
    }
}
