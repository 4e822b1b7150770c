/*
 * Drives a debug screen for one connected trainer device. It shows the device name, status,
 * supported commands, cadence, current power and the current targets, and it keeps resending a
 * resistance target. A caller must pass the device to SetDevice before Start runs, because Start
 * closes the screen when no connected device is set. Start creates the ResistanceController and
 * sends the first power target. Update then refreshes the texts every frame and resends either the
 * power or the slope target at most once per second, while AddPower and AddSlope change a target
 * and switch which of the two Update sends.
 */
using System;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ble;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class DebugScreenController : BaseScreenController
    {
        private DebugScreen screen;

        /// <summary>
        /// Start sends 100 W, and AddPower shifts it by the given step, so 100 plus two +10 steps
        /// gives 120 W.
        /// </summary>
        private int targetPower = 100;
        /// <summary>
        /// Chooses what Update resends: true sends targetPower, false sends targetSlope through the
        /// rider physics model.
        /// </summary>
        private bool powerMode = true;
        /// <summary>
        /// The slope is stored as a fraction, and Update shows it multiplied by 100, so 0.05
        /// appears as 5%.
        /// </summary>
        private double targetSlope = 0.0;

        private BaseDevice device;

        private ResistanceController resistanceController;

        /// <summary>
        /// Holds the Time.time of the last resistance command, and Update compares against it to
        /// limit resends to one per second.
        /// </summary>
        private float resistanceSetAttemptTimestamp = 0;

        private RiderPhysics physicalModel;

        protected override void Awake()
        {
            base.Awake();
            var user = Caliburn.Micro.IoC.Get<IUserManager>().GetUser();
            // The model is built from the user's weight with a road bike and is used only when the
            // slope target is sent.
            physicalModel = new RiderPhysics(user.Weight, BikeType.Road);
            
            SetCrashHandlerScreenName("device_debug");
        }

        protected override void Start()
        {
            base.Start();

            screen = GetComponent<DebugScreen>();

            if (device == null || !device.IsConnected)
            {
                log.Warn("Device not set or not connected, exiting Calibration screen");
                screen.Close();
                return;
            }

            resistanceController = new ResistanceController(device);

            // The timestamp moves only on success, so a failed first attempt leaves it at 0 and
            // Update retries once Time.time passes one second.
            if (resistanceController.SetTargetPower(targetPower))
            {
                resistanceSetAttemptTimestamp = Time.time;
            }

            UpdatePriorities();
        }

        private void UpdatePriorities()
        {
            // Sport profiles other than these two leave the priorities text unchanged.
            switch (SelectedSportProfile)
            {
                case SportProfile.Cycling:
                    // The list is labelled custom when AppConfig holds a bike priority setting and
                    // default otherwise, followed by each BleApiPriorities entry on its own line.
                    screen.SetPriorities(
                        $"Bike Controllable priorities ({(AppConfig.BleBikeControllablePriorities.IsNullOrEmpty() ? "default" : "custom")}):\n{string.Join("\n", BleApiPriorities.BikeControllablePriorities.Select(guid => guid.ToLogString()))}");
                    break;
                case SportProfile.Running:
                    screen.SetPriorities(
                        $"Run Controllable priorities ({(AppConfig.BleRunControllablePriorities.IsNullOrEmpty() ? "default" : "custom")}):\n{string.Join("\n", BleApiPriorities.RunControllablePriorities.Select(guid => guid.ToLogString()))}");
                    break;
            }
        }

        protected void Update()
        {
            string text = device?.Name + "\n" +
                          $"Status: {device?.ConnectionStatus}\n" +
                          $"Supported: {device?.SupportedCommands}\n";
            // Only BLE devices are asked this, and any other device gives null, which fails the ==
            // true test.
            if ((device as BleDevice)?.RequiresStartTrainingSession() == true)
            {
                text += "Requires training session start\n";
            }
            text += $"Cadence: {device?.CurrentValue(SydenorAttribute.Cadence)?.Value}";
            
            screen.SetDeviceInfo(text);

            screen.SetCurrentPower($"{device?.CurrentValue(SydenorAttribute.Power)?.Value} W");
            screen.SetTargetPower($"{targetPower} W");
            // The "#0.#" format keeps at most one decimal, so 0.055 becomes 5.5%.
            screen.SetTargetSlope($"{targetSlope * 100:#0.#}%");

            // The current target is resent every second even when it has not changed.
            if (Time.time - resistanceSetAttemptTimestamp > 1.0f)
            {
                if (powerMode)
                {
                    resistanceController.SetTargetPower(targetPower);
                }
                else
                {
                    resistanceController.SetTargetSlope(physicalModel, targetSlope, 0.0, 1.0, false);
                }

                resistanceSetAttemptTimestamp = Time.time;
            }
        }

        public void SetDevice(BaseDevice baseDevice)
        {
            // The device is fixed for the screen's lifetime, so a second call throws even when it
            // passes the same device.
            if (device != null)
            {
                throw new InvalidOperationException("Device can be set just once");
            }
            device = baseDevice ?? throw new ArgumentException("Device cannot be null");
        }

        public void AddPower(int increment)
        {
            targetPower += increment;
            powerMode = true;
        }

        public void AddSlope(double increment)
        {
            targetSlope += increment;
            powerMode = false;
        }
    }
}
