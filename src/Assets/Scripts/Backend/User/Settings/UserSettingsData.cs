/*
 * Serializable set of per-user preferences whose field initializers supply the defaults, plus
 * static lists of the values offered for several of them. The selected route and the overtaking
 * distance are stored separately for cycling and running. The Get and Set accessors pick the field
 * by SportProfile and throw ArgumentOutOfRangeException for any other profile, such as Unselected.
 * Other fields are read and written directly.
 */
using System;
using Sydenor.Backend.Storage;
using Sydenor.UI.Training.Drafting;

namespace Sydenor.Backend.User.Settings
{
    [Serializable]
    public class UserSettingsData : BaseData
    {
        #region Fields

        public const float DefaultUiScale = 1f;
        /// <summary>
        /// Choices offered for UIScale; the default of 1 is the first entry.
        /// </summary>
        public static readonly float[] UiScaleValues = new[] { 1f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f };

        public const float DefaultRealityLevel = 1f;
        /// <summary>
        /// Choices for RealityLevel in ascending order; the default of 1 is the fifth entry.
        /// </summary>
        public static readonly float[] RealityLevels = new[] { 0.3f, 0.5f, 0.7f, 0.9f, 1f, 1.1f, 1.25f, 1.5f };

        public const double DefaultOvertakingDistanceCycling = 5;
        /// <summary>
        /// Private, so these lists are reached only through GetOvertakingDistances; the cycling
        /// default 5 is in this list and the running default 3 is in the running list.
        /// </summary>
        private static readonly double[] OvertakingDistancesCycling = new[] { 2d, 3, 4, 5, 6, 7 };
        public const double DefaultOvertakingDistanceRunning = 3;
        private static readonly double[] OvertakingDistancesRunning = new[] { 1, 1.5d, 2, 2.5, 3, 3.5, 4, 4.5, 5 };

        /// <summary>
        /// Public static arrays, so any caller can change their elements, and the change is seen
        /// everywhere.
        /// </summary>
        public static readonly int[] SimulatorPowerValues = { 0, 50, 150, 200, 300, 500, 800, 1000 };
        public static readonly DraftingDisplayUnit[] DraftingDisplayUnitsVales = { DraftingDisplayUnit.Watt , DraftingDisplayUnit.Percent };
        #endregion

        public string AppVersion;

        public string RememberMe;
        public bool IsAccessToken;

        public bool RouteAutoPause= true;

        public float RealityLevel = DefaultRealityLevel;
        public bool RaceMode = true;
        public bool ShowAltitudeDetail = true;
        public bool ShowNearbyRiders = true;
        public bool ShowSplitInfo = true;

        public bool WarmUpEnabled = true;
        public bool CoolDownEnabled = true;
        public bool AllowPanorama = true;
        public RiderCameraDistance RiderCameraDistance = RiderCameraDistance.Far;

        public float UIScale = DefaultUiScale;
        // cycling
        public int SelectedRouteId;
        // running
        public int SelectedRouteIdRunning;

        // cycling
        public double OvertakingDistance = DefaultOvertakingDistanceCycling;
        // running
        public double OvertakingDistanceRunning = DefaultOvertakingDistanceRunning;

        public float GraphicScale;
        public bool VideoSmoothing;
        public MapType MapType;
        public float MapCameraDistance;
        public float MapCameraAngle;
        public bool MapTerrain;
        public bool AutoLoopTraining;
        public PowerUnit PowerUnit;
        public DraftingDisplayUnit DraftingDisplayUnit = DraftingDisplayUnit.Watt;
        public SportProfile SelectedSportProfile;

        public bool FollowLeader;

        public bool AntEverUsed;
        public bool ShowRouteHash;

        /// <summary>
        /// Returns the cycling or running route id; Unselected throws instead of returning a
        /// default.
        /// </summary>
        public int GetSelectedRouteId(SportProfile sportProfile)
        {
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    return SelectedRouteId;
                case SportProfile.Running:
                    return SelectedRouteIdRunning;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sportProfile));
            }
        }

        /// <summary>
        /// Writes only the field for the given profile, leaving the other profile's selection
        /// untouched.
        /// </summary>
        public void SetSelectedRouteId(int routeId, SportProfile sportProfile)
        {
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    SelectedRouteId = routeId;
                    break;
                case SportProfile.Running:
                    SelectedRouteIdRunning = routeId;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sportProfile));
            }
        }

        /// <summary>
        /// Mirrors GetSelectedRouteId: cycling reads OvertakingDistance, running reads
        /// OvertakingDistanceRunning.
        /// </summary>
        public double GetOvertakingDistance(SportProfile sportProfile)
        {
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    return OvertakingDistance;
                case SportProfile.Running:
                    return OvertakingDistanceRunning;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sportProfile));
            }
        }

        /// <summary>
        /// Stores the distance as given, without checking it against the values that
        /// GetOvertakingDistances offers.
        /// </summary>
        public void SetOvertakingDistance(double distance, SportProfile sportProfile)
        {
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    OvertakingDistance = distance;
                    break;
                case SportProfile.Running:
                    OvertakingDistanceRunning = distance;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sportProfile));
            }
        }

        /// <summary>
        /// Returns the static array itself rather than a copy, so a caller that changes an element
        /// changes the options for every instance.
        /// </summary>
        public double[] GetOvertakingDistances(SportProfile sportProfile)
        {
            switch (sportProfile)
            {
                case SportProfile.Cycling:
                    return OvertakingDistancesCycling;
                case SportProfile.Running:
                    return OvertakingDistancesRunning;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sportProfile));
            }
        }
    }
}
