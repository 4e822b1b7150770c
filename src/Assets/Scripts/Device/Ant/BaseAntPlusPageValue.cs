using System;
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant {
    /// <summary>
    /// Base for ANT+ common pages. The page number is fixed from byte 0 at construction.
    /// </summary>
    public abstract class BaseAntPlusPageValue: BasePageValue {
        /// <summary>
        /// ANT+ Common Page no. 
        /// </summary>
        public byte Page { get; }

        protected BaseAntPlusPageValue(AntDeviceType deviceType, byte[] data) : base (deviceType, data) {
            // all common ANT+ pages contain the page number at the 1st position
            Page = data[0];
        }

        /// <summary>
        /// Subclasses call this in their constructor, so a reader built on the wrong page fails
        /// with ArgumentException.
        /// </summary>
        protected void CheckPage(AntPlusCommonPage page) {
            if (Page != (byte) page) {
                throw new ArgumentException($"Mismatching page reader used, page: {Page}, should be: {page}");
            }
        }

        /// <summary>
        /// A plain cast that accepts any byte, including values with no named member.
        /// </summary>
        public static AntPlusCommonPage ParsePageType(byte b) {
            return (AntPlusCommonPage) b;
        }

    }
}
