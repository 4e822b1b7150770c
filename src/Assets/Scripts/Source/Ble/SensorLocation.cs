namespace Sydenor.Backend.Device.Ble {
	/// <summary>
	/// Bluetooth SIG Sensor Location characteristic (0x2A5D) values.
	/// </summary>
	public enum SensorLocation : byte {
		/// <summary>
		/// These are the characteristic's byte values, so a raw byte casts straight to this enum.
		/// Bytes above 16 give unnamed values.
		/// </summary>
		Other = 0,
		TopOfShoe = 1,
		InShoe = 2,
		Hip = 3,
		FrontWheel = 4,
		LeftCrank = 5,
		RightCrank = 6,
		LeftPedal = 7,
		RightPedal = 8,
		FrontHub = 9,
		RearDropout = 10,
		Chainstay = 11,
		RearWheel = 12,
		RearHub = 13,
		Chest = 14,
		Spider = 15,
		ChainRing = 16
	}
}
