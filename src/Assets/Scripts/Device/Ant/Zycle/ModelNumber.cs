namespace Sydenor.Backend.Device.Ant.Zycle {
    /// <summary>
    /// Model numbers of the trainers made by Bkool / Versa Design (Zycle and Bkool brands).
    /// </summary>
    public enum ModelNumber : ushort {
        Classic1 = 1,
        Classic2 = 2,
        Go = 3,
        Go2 = 4,
        Pro1 = 5,
        Pro2 = 6,
        Pro3 = 7,
        Air = 8,
        AirLite = 9,
        BikeV1 = 10,
        BikeV2 = 11,
        ZBike = 12,
        ZPro = 13,
        ZDrive = 14,
        ZDrivePlus = 15,
    }
}
