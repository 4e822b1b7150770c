using System.Collections.Generic;

namespace Sydenor.UI.Device.TireSize
{
    /// <summary>
    /// Static catalogue of tire sizes. Circumference is not unique across entries, so the name is
    /// the only thing that tells two sizes apart. The trainer panel also compares tire sizes by
    /// name, ignoring case, so two names differing only in case would count as the same size there.
    /// </summary>
    public static class TireSizeHelper
    {
        
        /// <summary>
        /// Exposes the backing list only through a read-only interface. Its entries are immutable
        /// TireSize objects, so nothing reached through this property can change them.
        /// </summary>
        public static IReadOnlyList<TireSize> TireSizes => tireSizes;
        
        /// <summary>
        /// Entries keep the order they are written in and are not sorted. Circumference does not
        /// rise steadily even within a rim group: 20" x 1.95" is 1565 while the 20" x 1-1/8" entry
        /// right after it is 1545. Values also repeat: 2105 is both 700 x 25C and 650 x 38B, and
        /// 2068 is both 26" x 2.1" and 26" x 1-3/8". Never search this list by circumference or
        /// assume a circumference picks out a single entry. Going by the comments in the list,
        /// values are in millimetres.
        /// </summary>
        private static readonly List<TireSize> tireSizes = new()
        {
            // Bicycle tires sizes extracted from https://www.bestbikeparts.de/eigene-seiten/tyerircumfermences.html plus tubular road sizes,
            // with a few missing sizes added. I can't find references for all 700c sizes, so most are guesses. Also not all are official.
            new TireSize("700 x 18C", 2070),
            new TireSize("700 x 19C", 2080),
            new TireSize("700 x 20C", 2086),
            new TireSize("700 x 23C", 2096),
            new TireSize("700 x 25C", 2105),     // Schwalbe Lugano Folding
            new TireSize("700C Tubular", 2130),  // For no particular reason - tubulars are only sold by pair, no knowing if all tubulars use the same measurement.
            new TireSize("700 x 28C", 2136),     // Schwalbe Lugano Folding
            new TireSize("700 x 30C", 2146),     // Schwalbe Lugano Folding
            new TireSize("700 x 32C", 2155),     // Schwalbe G-One - Truly measured, 2155 => 10 revolutions per 2.155km on my trainer.
            new TireSize("700 x 35C", 2168),     // Rubida Pro Tour
            new TireSize("700 x 38C", 2180),     // Clement PDX, labled 2.1
            new TireSize("700 x 40C", 2200),     // Schwalbe G-One
            new TireSize("700 x 44C", 2235),     // Maxxis High Road
            new TireSize("700 x 45C", 2242),     // Compass Grizzly.  NOTE: labled 44, but measures closer to 45 mm.
            new TireSize("700 x 47C", 2268),     // Schwalbe G-One
            new TireSize("650 x 20C", 1938),     // While 700C tires are excellent for training since they match the wheel circumference, there are some high performance races bikes with thinner 650C tires.  I'll add the 650C sizes, but not more detailed research on them.
            new TireSize("650 x 23C", 1944),
            new TireSize("650 x 35A", 2090),
            new TireSize("650 x 38B", 2105),
            new TireSize("650 x 38A", 2125),
            new TireSize("12\" x 1.75\"", 935),    // Guestimate. Most labeled 12" are for electronic scooters or the like.
            new TireSize("12\" x 1.95\"", 940),    // Guestimate
            new TireSize("14\" x 1.50\"", 1020),   // Guestimate, typicaly 14" is for drift trikes, scooters, etc.
            new TireSize("14\" x 1.75\"", 1055),   // Guestimate
            new TireSize("16\" x 1.50\"", 1185),
            new TireSize("16\" x 1.75\"", 1195),
            new TireSize("16\" x 2.00\"", 1245),
            new TireSize("16\" x 1-1/8\"", 1290),
            new TireSize("16\" x 1-3/8\"", 1300),
            new TireSize("18\" x 1.50\"", 1340),
            new TireSize("18\" x 1.75\"", 1350),
            new TireSize("20\" x 1.25\"", 1450),
            new TireSize("20\" x 1.35\"", 1460),
            new TireSize("20\" x 1.50\"", 1490),
            new TireSize("20\" x 1.75\"", 1515),
            new TireSize("20\" x 1.95\"", 1565),
            new TireSize("20\" x 1-1/8\"", 1545),  // Tioga Sector
            new TireSize("20\" x 1-3/8\"", 1615),
            new TireSize("22\" x 1-3/8\"", 1770),
            new TireSize("22\" x 1-1/2\"", 1785),
            new TireSize("24\" x 3/4\" Tubular", 1785),  // I'm not sure why there are more entries for Tubulars than Clinchers for 24" and 26".  The one labled 24 x 1, Dunlop for example, is actually clincher, but has thier measurements labled tubular.
            new TireSize("24\" x 1\"", 1753),
            new TireSize("24\" x 1-1/8\"", 1795),
            new TireSize("24\" x 1-1/4\"", 1905),
            new TireSize("24\" x 1.75\"", 1890),
            new TireSize("24\" x 2.00\"", 1925),  // G-One comes really close to this at 1920 mm, but not quite. For faster training, save the 5 m of lost distance.
            new TireSize("24\" x 2.125\"", 1965),
            new TireSize("26\" x 7/8\" Tubular", 1920),
            // Popular in old European racing bikes for training.  I have 1-1/8th tires but don't want to spend 5 mins every time I warm up pedaling the wrong circumference.
            // More popular for road bikes because they spin faster for a given speed, and roll easier - which the trainer doesn't make much use of.  MTBs rarely ride on the trainer because of the heavy, knobby, tread making a racket.                                                   
            // Some tires marked 26" are labled for MTBs and 29ers, and actually use 559mm rims, but have 26" nomenclature because of 1 inch diameters, not due to having a 26" diameter.
            new TireSize("26\" x 1.25\"", 1950),
            new TireSize("26\" x 1.40\"", 2005),
            new TireSize("26\" x 1.50\"", 2010),
            new TireSize("26\" x 1.75\"", 2023),
            new TireSize("26\" x 1.95\"", 2050),
            new TireSize("26\" x 2.00\"", 2055),
            new TireSize("26\" x 2.1\"", 2068),    // Most popular for MTB training.
            new TireSize("26\" x 2.125\"", 2070),
            new TireSize("26\" x 2.35\"", 2083),
            new TireSize("26\" x 3.00\"", 2170),
            new TireSize("26\" x 1-1.0\"", 1913),
            new TireSize("26\" x 1\"", 1952),
            new TireSize("26\" x 1-1/8\"", 1970),
            new TireSize("26\" x 1-3/8\"", 2068),
            new TireSize("26\" x 1-1/2\"", 2100),
            new TireSize("27\" x 1\"", 2145),
            new TireSize("27\" x 1-1/8\"", 2155), // 1-1/8 and 1-1/4 labled 27" are really MTB 650B out of the factory.
            new TireSize("27\" x 1-1/4\"", 2161), // 1-1/4 and 1-3/8 labled 27" are really MTB 650B out of the factory.
            new TireSize("27\" x 1-3/8\"", 2169),
            new TireSize("27.5\" x 1.50\"", 2079),  //27.5 might not have been used with 26/27 diameter rims, but MTBs sure are shifting from rim size to rim size and I'll keep up.  Though I haven't got a 27.5.
            new TireSize("27.5\" x 1.95\"", 2090),
            new TireSize("27.5\" x 2.10\"", 2148),
            new TireSize("27.5\" x 2.25\"", 2182),
            new TireSize("29\" x 2.25\"", 2281),
            new TireSize("29\" x 2.1\"", 2288),
            new TireSize("29\" x 2.2\"", 2298),
            new TireSize("29\" x 2.3\"", 2326)
        };
    }
}
