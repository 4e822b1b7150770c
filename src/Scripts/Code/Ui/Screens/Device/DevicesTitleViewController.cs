/*
 * Keeps the devices title bar in step with the Bluetooth and ANT adapters. It reads both adapter
 * states from the DeviceSetManager and passes them to the view in Start and again every frame.
 */
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Device;
using PeldaRia.UI.Controller;
using UnityEngine;
using Caliburn.Micro;

namespace Sydenor.UI.Device
{
    public class DevicesTitleViewController : ViewController
    {
        private DevicesTitleView view;

        private DeviceSetManager deviceSetManager;

        protected override void Awake()
        {
            base.Awake();
            // The manager is resolved in Awake, so it is available for the first state push in
            // Start.
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();
            view = GetComponent<DevicesTitleView>();
            view.SetBleState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.BLE));
            view.SetAntState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.ANT));
        }

        protected void Update()
        {
            view.SetBleState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.BLE));
            view.SetAntState(deviceSetManager.DeviceAdapter.GetState(ConnectionInterface.ANT));
        }
    }
}
