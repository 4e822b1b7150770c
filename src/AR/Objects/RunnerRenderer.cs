using UnityEngine;

namespace PeldaRia.AR.Objects
{
    /// <summary>
    /// The model of a runner on the route, animated by the runner's speed.
    /// </summary>
    public class RunnerRenderer : BaseRenderer
    {
        private const string SpeedParameter = "Speed";

        protected override void SetupModels()
        {
            InitMaterials();
        }

        protected override void Update()
        {
            base.Update();

            if (animator != null)
            {
                animator.SetFloat(SpeedParameter, Paused ? 0 : Speed);
            }
        }
    }
}
