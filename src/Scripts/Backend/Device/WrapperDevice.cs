/*
 * Abstract base for devices built from other devices, exposing them through SourceDevices, with an
 * overridable release hook.
 */
using Sydenor.UI.Device;
using System.Collections.Generic;

namespace Sydenor.Backend.Device
{
    public abstract class WrapperDevice : AbstractDevice
    {
        protected WrapperDevice(List<BaseDevice> wrappedDevices, IDeviceEnvironment settings)
            : base(settings)
        {
            // The list is copied to an array, so later changes to the caller's list do not affect
            // SourceDevices.
            SourceDevices = wrappedDevices.ToArray();
        }

        public override IEnumerable<BaseDevice> SourceDevices { get; }

        /// <summary>
        /// Empty by default; subclasses override this to release what they hold.
        /// </summary>
        protected internal virtual void Release()
        {
        }
    }
}
