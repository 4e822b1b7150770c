/*
 * Serializable entry from the user's heart rate or power zones, holding a color string and the
 * zone's abs value.
 */
using System;

namespace Sydenor.Backend.User
{
    [Serializable]
    public class UserZoneData
    {
        public string Color;
        public int Value;
    }
}
