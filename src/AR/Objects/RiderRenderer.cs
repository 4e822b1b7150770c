/*
 * Sets up and animates the cyclist model. Initialize records which helmet and bike variants to
 * use. SetupModels loads those parts from Resources, applies the helmet and bike textures and
 * looks up the two wheel transforms. On each frame Update feeds the animator from the public
 * properties and spins the wheels by the distance covered.
 */
using PeldaRia.AR.Characters;
using UnityEngine;

namespace PeldaRia.AR.Objects
{
    /// <summary>
    /// The model of a cyclist on the route: helmet and bike parts, jersey, helmet and bike textures, and the
    /// animation driven by the rider's cadence, power, slope and speed.
    /// </summary>
    public class RiderRenderer : BaseRenderer
    {
        private const string HelmetPath = "Models/Parts/Helmet";
        private const string AeroHelmetPath = "Models/Parts/HelmetAero";
        private const string RoadBikePath = "Models/Parts/BikeRoad";
        private const string TimeTrialBikePath = "Models/Parts/BikeTimeTrial";
        /// <summary>
        /// Wheel radius in the length unit of Speed. Update divides the distance travelled by it to
        /// get the wheel rotation.
        /// </summary>
        private const float WheelRadius = 0.336f;

        private const string CadenceParameter = "Cadence";
        private const string PowerParameter = "Power";
        private const string SlopeParameter = "Slope";
        private const string SpeedParameter = "Speed";
        private const string WinParameter = "Win";
        private const string LockIdleParameter = "LockIdle";

        private bool aeroHelmet;
        private bool timeTrialBike;
        private Transform frontWheel;
        private Transform rearWheel;

        public Texture2D HelmTexture { get; set; }
        public Texture2D BikeTexture { get; set; }

        public float Weight { get; set; }
        public float Power { get; set; }
        public float Cadence { get; set; }
        public float Slope { get; set; }
        public bool WinAnimation { get; set; }
        public bool LockIdleAnimations { get; set; }

        /// <summary>
        /// Shadow drawn under the model when the real shadows are off.
        /// </summary>
        public GameObject FakeShadowRenderer { get; set; }

        public void Initialize(bool male, bool ironManJersey, bool timeTrial)
        {
            Initialize(male);
            // Either the Ironman jersey or a time-trial ride selects the aero helmet, but only a
            // time-trial ride selects the time-trial bike.
            aeroHelmet = ironManJersey || timeTrial;
            timeTrialBike = timeTrial;
        }

        protected override void SetupModels()
        {
            // Each part prefab is picked by the flags above and attached to the avatar under its
            // part type.
            avatarSetup.SetupModels(Resources.Load<GameObject>(aeroHelmet ? AeroHelmetPath : HelmetPath), CharacterPartData.PartType.Helmet);
            avatarSetup.SetupModels(Resources.Load<GameObject>(timeTrialBike ? TimeTrialBikePath : RoadBikePath), CharacterPartData.PartType.Bike);
            // Textures are applied only once both parts exist, because InitMaterials sets the
            // textures of the helmet and bike parts.
            InitMaterials();
            // Either wheel may stay null, and Update checks each one before rotating it.
            avatarSetup.GetWheels(ref frontWheel, ref rearWheel);
        }

        protected override void InitMaterials()
        {
            base.InitMaterials();
            avatarSetup.SetOtherPartTexture(CharacterPartData.PartType.Helmet, HelmTexture);
            avatarSetup.SetOtherPartTexture(CharacterPartData.PartType.Bike, BikeTexture);
        }

        protected override void Update()
        {
            base.Update();

            if (animator != null)
            {
                // While paused, cadence, power and speed are zeroed so that pedalling stops. Slope
                // and the win and idle flags still pass through unchanged.
                animator.SetFloat(CadenceParameter, Paused ? 0 : Cadence);
                animator.SetFloat(PowerParameter, Paused ? 0 : Power);
                animator.SetFloat(SlopeParameter, Slope);
                animator.SetFloat(SpeedParameter, Paused ? 0 : Speed);
                animator.SetBool(WinParameter, WinAnimation);
                animator.SetBool(LockIdleParameter, LockIdleAnimations);
            }

            if (!Paused)
            {
                // Arc length divided by radius gives radians, converted to degrees for Rotate. For
                // example, at speed 10 and 60 fps: 10 × 0.0167 / 0.336 ≈ 0.496 rad ≈ 28.4°.
                float angle = Speed * Time.deltaTime / WheelRadius * Mathf.Rad2Deg;
                if (frontWheel != null)
                {
                    frontWheel.Rotate(angle, 0, 0);
                }
                if (rearWheel != null)
                {
                    rearWheel.Rotate(angle, 0, 0);
                }
            }
        }
    }
}
