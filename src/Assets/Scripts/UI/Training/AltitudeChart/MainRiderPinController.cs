/*
 * Resolves the user manager through Caliburn.Micro IoC in Awake, then reads the user's unit system
 * and UI scale from it on each access. It also holds a settable distance-change callback.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinController : ViewController
    {
        private IUserManager userManager;

        public UnitSystem UnitSystem => userManager.GetUser().UnitSystem;

        public float UiScale => userManager.GetSettings().UIScale;

        public Action<float> PerformDistanceChangeAction { get; set; }

        protected override void Awake()
        {
            base.Awake();

            userManager = IoC.Get<IUserManager>();
        }
    }
}
