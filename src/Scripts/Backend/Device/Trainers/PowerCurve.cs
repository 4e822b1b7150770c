/*
 * Turns a speed into power using a polynomial whose coefficients are ordered from the constant
 * term upward.
 */
using PeldaRia.Utils.Units;
using System;

namespace Sydenor.Backend.Device.Trainers
{
    public class PowerCurve
    {
        private double[] coefficients;

        public PowerCurve(double[] coefficients)
        {
            this.coefficients = coefficients;
        }

        /// <summary>
        /// The speed is given in m/s and evaluated in km/h. Example: coefficients [0, 10] at 5 m/s
        /// (18 km/h) give 180. Empty coefficients give 0, and NaN or infinite speed gives NaN.
        /// </summary>
        public double GetPower(double speed)
        {
            if (double.IsNaN(speed) || double.IsInfinity(speed))
                return double.NaN;
            
            speed = UnitConverter.ConvertSpeed(speed, Unit.MetersPerSecond, Unit.KilometersPerHour);

            var power = 0.0;
            for (var k = 0; k < coefficients.Length; k++)
                power += Math.Pow(speed, k) * coefficients[k];

            return power;
        }
    }
}
