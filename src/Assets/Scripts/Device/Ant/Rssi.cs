namespace Sydenor.Backend.Device.Ant {
    /// <summary>
    /// https://www.thisisant.com/wp-content/uploads/2018/04/ANT-Standard2-4-ANT-Interface-for-nRF51-Devices.pdf
    /// extended data: 
    /// 6:byte | Flag + Type + L + Threshold-------------------
    ///          | F|T  T  T| T  T  T| T  T  T T  T  T  T  T  T
    /// 7:byte | RSSI
    /// 
    /// ------------------------------------------
    /// Element: Flag (F)
    /// Indicates whether this extended data must be included with the rest of the data
    /// associated with the channel ID.
    /// 1 - Extended data must be included
    /// 0 - No extended data is present
    /// 
    /// ------------------------------------------
    /// Element: Measurement type (Type bits)
    /// Indicates the type of measurement being provided in the RSSI field.
    /// 000 - 011 - Reserved
    /// 100 - RSSI in dBm from 0 to -127 dBm (based on 2's complement convention)
    /// 101 - 111 - Reserved
    /// 
    /// ------------------------------------------
    /// Element: Threshold configuration (TT TTTT)
    /// Contains threshold value above which an channel event message is sent to the host.
    /// 
    /// ------------------------------------------
    /// </summary>
    /// <remarks>Important!: extended flag bit must be enabled: 0xFF,0xFF,0xFF,0xFF,0xFF,0xFF,F|T T T|T T T|T T T T T T T T,R S S- T 0.</remarks>
    public struct Rssi {
        /// <summary>
        /// MSn byte static 0x
        /// </summary>
        public byte MeasurementType;
        /// <summary>
        /// Signed, because the documented range is 0 to -127 dBm.
        /// </summary>
        public sbyte Value;
        public byte Threshold;

        /// <summary>
        /// Only a MeasurementType of exactly 0x20 is valid. A default struct has 0 and is therefore
        /// invalid, and Value should be ignored then.
        /// </summary>
        public bool IsValid() {
            return this.MeasurementType == 0x20;
        }

    }
}
