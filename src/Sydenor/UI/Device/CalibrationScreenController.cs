/*
 * Runs a trainer calibration for one device. SetDevice stores the device and asks it for its
 * calibration type, and the reply creates a KeepSpeedCalibrationController. Start closes the
 * screen if no connected device has been set by then. Update turns the controller's status into
 * text on the CalibrationScreen each frame, and OnDestroy disposes the controller.
 */
using System;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Calibration;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common.Screens;
using Sydenor.Utils;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Device
{
    public class CalibrationScreenController : BaseScreenController
    {
        private CalibrationScreen screen;

        private BaseCalibrationController calibrationController;

        private BaseDevice device;

        protected override void Start()
        {
            base.Start();

            screen = GetComponent<CalibrationScreen>();

            // SetDevice must be called before Start. Otherwise, or if the device is no longer
            // connected, the screen closes right away.
            if (device == null || !device.IsConnected)
            {
                log.Warn("Device not set or not connected, exiting Calibration screen");
                screen.Close();
            }
        }

        protected void Update()
        {
            // A controller that is not the keep-speed kind, or no controller at all, yields a null
            // status and takes the first case.
            var controller = calibrationController as KeepSpeedCalibrationController;

            switch (controller?.Status)
            {
                case null:
                    // This text also appears while the calibration-type reply is still pending,
                    // because the controller is created only in that callback. The interpolated
                    // type is then empty.
                    screen.SetStatus($"Calibration {calibrationController?.GetType()} not supported");
                    break;
                case RollDownCalibrationStatus.NotSupported:
                    screen.SetStatus("Calibration not supported");
                    break;
                case RollDownCalibrationStatus.NotCalibrated:
                    screen.SetStatus("Not calibrated yet");
                    break;
                case RollDownCalibrationStatus.WarmUp:
                    // The countdown hint appears only while the speed is within the required
                    // range, bounds included. With a range of 20 to 30, a speed of 25 shows the
                    // hint and 31 hides it.
                    var hintVisibility = controller.Parameters.RequiredSpeedMin <= controller.CalibrationSpeed && controller.CalibrationSpeed <= controller.Parameters.RequiredSpeedMax;
                    // Only the first part of the formatted minimum speed is used, while the
                    // maximum is formatted in full. All speeds are shown in metric units.
                    screen.SetStatus(
                        "Calibration warm up" + "\n" +
                        $"Current speed: {controller.CalibrationSpeed.FormatSpeed(UnitSystem.Metric)}" + "\n" +
                        $"Keep speed in range {controller.Parameters.RequiredSpeedMin.FormatSpeedParts(UnitSystem.Metric)[0]} - {controller.Parameters.RequiredSpeedMax.FormatSpeed(UnitSystem.Metric)}" + "\n" +
                        (hintVisibility ? $"Continue next {controller.TimeToFinishKeepSpeed.TotalSeconds.Format(TimeFormat.Style4)} seconds" : "")
                    );
                    break;
                case RollDownCalibrationStatus.Initializing:
                    screen.SetStatus(
                        "Initializing calibration" + "\n" +
                        $"Current speed: {controller.CalibrationSpeed.FormatSpeed(UnitSystem.Metric)}" + "\n" +
                        $"Keep speed in range {controller.Parameters.RequiredSpeedMin.FormatSpeedParts(UnitSystem.Metric)[0]} - {controller.Parameters.RequiredSpeedMax.FormatSpeed(UnitSystem.Metric)}" + "\n"
                    );
                    break;
                case RollDownCalibrationStatus.InProgress:
                    screen.SetStatus(
                        "Stop pedalling, calibration in progress" + "\n" +
                        $"Current speed: {controller.CalibrationSpeed.FormatSpeed(UnitSystem.Metric)}" + "\n"
                    );
                    break;
                case RollDownCalibrationStatus.Success:
                    screen.SetStatus("Calibration succeeded, exit the screen");
                    break;
                case RollDownCalibrationStatus.Failed:
                    screen.SetStatus("Calibration failed, exit the screen and retry please");
                    break;
                default:
                    // Reached for status values not listed above; the raw status is printed.
                    screen.SetStatus($"Unknown calibration controller status: {calibrationController.Status}");
                    break;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            calibrationController?.Dispose();
        }

        public void SetDevice(BaseDevice baseDevice)
        {
            // Each controller takes only one device. A second call throws
            // InvalidOperationException, and a null device throws ArgumentException.
            if (device != null)
            {
                throw new InvalidOperationException("Device can be set just once");
            }

            device = baseDevice ?? throw new ArgumentException("Device cannot be null");

            // The calibration controller is created only in this command's callback, not directly
            // by SetDevice.
            device.SendCommand(CommandFactory.GetCalibrationType((CommandResponseStatus status, RollDownCalibrationType? type) =>
            {
                // A failed status or a missing type only logs an error. No controller is created,
                // so Update keeps showing the unsupported message.
                if (!status.IsSuccess || type == null)
                {
                    log.Error($"Unable to get calibration type from device {device}");
                    return;
                }
                
                switch (type.Value)
                {
                    case RollDownCalibrationType.HitSpeed:
                        // Hit-speed calibration creates no controller.
                        log.Warn($"Hit speed calibration not implemented yet");
                        break;
                    case RollDownCalibrationType.KeepSpeed:
                        calibrationController = new KeepSpeedCalibrationController(device);
                        break;
                    default:
                        // Any other type value throws inside the callback.
                        throw new ArgumentOutOfRangeException();
                }
            }));
        }
    }
}
