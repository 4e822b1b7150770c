namespace Sydenor.Backend.Device.Ble {
	/// <summary>
	/// Result code of a control point response (Fitness Machine, Cycling Power and SC control points share the values).
	/// </summary>
	public enum ControlPointResponseValue : byte {
		Reserved = 0,
		Success = 1,
		NotSupported = 2,
		InvalidParameter = 3,
		OperationFailed = 4,
		ControlNotPermitted = 5
	}
}
