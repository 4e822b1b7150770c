/*
 * User settings codes. SportFlags uses the same numbers as SportProfile, so (SportFlags)profile
 * gives the matching flag, Unselected maps to None, and 3 means both sports.
 */
using System;

namespace Sydenor.Backend.User.Settings
{
    /// <summary>
    /// Byte-backed, with values 0 to 2.
    /// </summary>
    public enum BikeType : byte
    {
        Unspecified = 0,
        Road = 1,
        TimeTrial = 2
    }

    public enum MapType
    {
        Satellite = 0,
        Outdoor = 1,
        Street = 2
    }

    public enum PowerUnit
    {
        WattPerKg = 0,
        Ftp = 1
    }

    public enum RiderCameraDistance
    {
        FirstPerson = 0,
        Near = 1,
        Far = 2
    }

    [Flags]
    public enum SportFlags
    {
        None = 0,
        Cycling = 1,
        Running = 2
    }

    public enum SportProfile : byte
    {
        Unselected = 0,
        Cycling = 1,
        Running = 2
    }
}
