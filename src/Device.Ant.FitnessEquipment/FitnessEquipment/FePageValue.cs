/*
 * Base for FE-C page readers: it ties each page to the fitness equipment device type and gives
 * subclasses a guard that rejects a payload for another page.
 */
using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Base of the FE-C data pages.
    /// </summary>
    public abstract class FePageValue : BaseAntPlusPageValue
    {
        protected FePageValue(byte[] data) : base(AntDeviceType.FitnessEquipment, data)
        {
        }

        /// <summary>
        /// Subclass constructors call this before reading fields, so a wrong payload throws
        /// ArgumentException instead of giving values read from the wrong layout.
        /// </summary>
        protected void CheckPage(FePage page)
        {
            if (Page != (byte) page)
            {
                throw new ArgumentException($"Mismatching page reader used, page: {Page}, should be: {page}");
            }
        }

        /// <summary>
        /// Every FE page maps to Success.
        /// </summary>
        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            return CommandResponseCode.Success;
        }
    }
}
