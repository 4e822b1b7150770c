/*
 * Rider contracts at three levels. IRider carries identity, display and physics values for any
 * rider, and IRouteRider adds position and finish state on a route. IRealRider holds a rider's
 * recorded training data, its laps and sample buffers keyed by SydenorAttribute, which is the same
 * key that GetCurrentValue, GetSamplesBuffer and AddAttributeBuffer take.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public interface IRealRider
    {
        bool UsedSimulators { get; }

        string Firstname { get; }

        string Lastname { get; }

        double Distance { get; }

        double NormalizedPower { get; }

        double TrainingStressScore { get; }

        double IntensityFactor { get; }

        double Work { get; }

        List<Lap> Laps { get; }

        Dictionary<SydenorAttribute, ActivityValuesBuffer> SamplesBuffers { get; }

        ActivityPowerBuffer PowerBuffer { get; }

        ActivityValuesBuffer GetSamplesBuffer(SydenorAttribute attribute);

        Lap Lap(double trainingTime);

        void Finish(double trainingTime);

        void AddAttributeBuffer(SydenorAttribute attribute);
    }

    public interface IRider
    {
        SportProfile Sport { get; }

        BikeType BikeType { get; }

        int Id { get; }

        int UserId { get; }

        string Username { get; }

        string NameShort { get; }

        string NameLong { get; }

        string Team { get; }

        string CountryCode { get; }

        UserGender Gender { get; }

        double Speed { get; }

        double TrainingTime { get; }

        /// <summary>
        /// StartTimeOffset and NetRank are the only settable members of IRider.
        /// </summary>
        double StartTimeOffset { get; set; }

        Color SkinColor { get; }

        Color UserColor { get; }

        double Ftp { get; }

        double Weight { get; }

        string AvatarUrl { get; }

        RiderPhysics PhysicalModel { get; }

        int NetRank { get; set; }

        double GetCurrentValue(SydenorAttribute attribute);

        /// <summary>
        /// trainingTime defaults to 0 when omitted.
        /// </summary>
        void Update(double trainingTime = 0);
    }

    public interface IRouteRider : IRider
    {
        PeldaRia.Trajectories.Trajectory Route { get; }

        /// <summary>
        /// RouteDistance can be set, unlike LapDistance.
        /// </summary>
        double RouteDistance { get; set; }

        double LapDistance { get; }

        int JerseyId { get; }

        bool IsAtFinish { get; }

        double FinishTime { get; }

        void BackToStart();

        void SetMultiLap(int lapCount, double lapLength);
    }

    public enum RiderDisplayStyle
    {
        NameShort = 0,
        NameLong = 1
    }

    public static class RouteFinishTime
    {
        /// <summary>
        /// double.MaxValue is greater than any real finish time, so sorting finish times in
        /// ascending order places riders holding this value last.
        /// </summary>
        public const double InvalidFinishTime = double.MaxValue;
    }
}
