/*
 * Builds simulated test riders: each rider gets a gender, a start position along the route, and
 * power and cadence samples shaped by a curve. The caller picks a curve with CreateCurve and
 * stores it in a TestRiderSamples, then calls PrepareTestRiderData to set the start distance. The
 * group split and merge modes also scale PowerSamples.BaseValue, so power samples must be set
 * before that call. GetValue then reads BaseValue times the curve at a given time, optionally
 * wrapping time around the curve's span. All random draws except NormalRandom share one static
 * Random.
 */
using System;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils;
using UnityEngine;
using Random = System.Random;

namespace Sydenor.Backend.Route.TestRider
{
    /// <summary>
    /// Plain data holder for one simulated rider; PowerSamples and CadenceSamples start as null and
    /// must be assigned by the caller.
    /// </summary>
    public class TestRiderData
    {
        public int UserId;
        public string UserName;

        public UserGender Gender;

        public string CountryCode;

        public Color SkinColor;
        public Color UserColor;

        /// <summary>
        /// Must be non-null before PrepareTestRiderData runs in any group mode, because those modes
        /// multiply its BaseValue in place.
        /// </summary>
        public TestRiderSamples PowerSamples;
        public TestRiderSamples CadenceSamples;
        
        public double RouteDistance;

        /// <summary>
        /// Defaults to a road bike unless the caller overrides it.
        /// </summary>
        public BikeType BikeType = BikeType.Road;
    }

    public static class TestRiderDataHelper
    {
        /// <summary>
        /// Shared by GetGender, the random placement modes and CreateConstantCurve; NormalRandom
        /// does not use it.
        /// </summary>
        private static readonly Random Random = new Random();

        /// <summary>
        /// Maps the test setting to a user gender; any value not listed falls back to Male.
        /// </summary>
        public static UserGender GetGender(TestRiderGender gender)
        {
            switch (gender)
            {
                case TestRiderGender.Male:
                {
                    return UserGender.Male;
                }
                case TestRiderGender.Female:
                {
                    return UserGender.Female;
                }
                case TestRiderGender.Random:
                {
                    // Values above 0.5 give Female and the rest give Male, so each outcome has
                    // about an even chance.
                    return Random.NextDouble() > 0.5 ? UserGender.Female : UserGender.Male;
                }
                default:
                {
                    return UserGender.Male;
                }
            }
        }

        /// <summary>
        /// Returns null for any mode other than the three handled ones, so callers must check
        /// before storing the curve in TestRiderSamples.
        /// </summary>
        public static LinearSpline CreateCurve(TestRiderMode mode)
        {
            switch (mode)
            {
                case TestRiderMode.Constant:
                {
                    return CreateConstantCurve();
                }
                case TestRiderMode.ConstantRandom:
                {
                    return CreateConstantCurve(random: true);
                }
                case TestRiderMode.Attack:
                {
                    return CreateAttackCurve();
                }
            }

            return null;
        }

        /// <summary>
        /// Sets RouteDistance from the placement mode; index is the rider's position in
        /// 0..riderCount-1, and riderCount must be positive for UniformDistribution. For example,
        /// routeLenght 1000 with 4 riders gives distances 0, 250, 500 and 750.
        /// </summary>
        public static void PrepareTestRiderData(TestRiderData data, TestRidersMode testRidersMode, double routeLenght, int index, int riderCount)
        {
            switch (testRidersMode)
            {
                case TestRidersMode.OnTheStart:
                {
                    data.RouteDistance = 0;
                    break;
                }
                case TestRidersMode.UniformDistribution:
                {
                    double interval = routeLenght / riderCount;
                    data.RouteDistance = index * interval;
                    break;
                }
                case TestRidersMode.RandomDistribution:
                {
                    // Draws the start point anywhere between the route start and routeLenght, so
                    // riders may overlap.
                    data.RouteDistance = Random.NextDouble(0, routeLenght);
                    break;
                }
                // Places riders on the start line, the same as OnTheStart.
                case TestRidersMode.StartSort:
                {
                    data.RouteDistance = 0;
                    break;
                }
                case TestRidersMode.GroupSplit1:
                {
                    // The group modes also change PowerSamples.BaseValue; calling this twice on
                    // the same data multiplies power twice.
                    PrepareGroupSplit1(data, routeLenght, index, riderCount);
                    break;
                }
                case TestRidersMode.GroupSplit2:
                {
                    PrepareGroupSplit2(data, routeLenght, index, riderCount);
                    break;
                }
                case TestRidersMode.GroupMerge1:
                {
                    PrepareGroupMerge1(data, routeLenght, index, riderCount);
                    break;
                }
                case TestRidersMode.GroupMerge2:
                {
                    PrepareGroupMerge2(data, routeLenght, index, riderCount);
                    break;
                }
                default:
                {
                    data.RouteDistance = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a flat curve with the same value at 0 and 30. The random variant draws one factor
        /// between 0.9 and 1.1 per rider, so riders hold slightly different steady efforts.
        /// </summary>
        private static LinearSpline CreateConstantCurve(bool random = false)
        {
            double factor;
            if (random)
            {
                factor = Random.NextDouble(.9, 1.1);
            }
            else
            {
                factor = 1;
            }
			
            LinearSpline curve = new LinearSpline();
            curve.AddPoint(0, factor);
            curve.AddPoint(30, factor);
			
            return curve;
        }
		
        /// <summary>
        /// Builds an effort profile that is 1 up to 5, peaks at 2 at 8, eases to 1.5 at 15, and is
        /// back to 1 from 20 to 30.
        /// </summary>
        private static LinearSpline CreateAttackCurve()
        {
            LinearSpline curve = new LinearSpline();
            curve.AddPoint(0, 1);
            curve.AddPoint(5, 1);
            curve.AddPoint(8, 2);
            curve.AddPoint(15, 1.5);
            curve.AddPoint(20, 1);
            curve.AddPoint(30, 1);
			
            return curve;
        }

        /// <summary>
        /// Splits the field at mid-route. Indices below riderCount/2 (integer division) start up to
        /// 50 behind the midpoint at half power, and the rest start up to 50 ahead at 1.5 times
        /// power, so the gap grows. For example, with 5 riders and length 1000, indices 0 and 1
        /// start between 450 and 500, and indices 2 to 4 start between 500 and 550.
        /// </summary>
        private static void PrepareGroupSplit1(TestRiderData data, double routeLenght, int index, int riderCount)
        {
            double splitDistance = routeLenght / 2;
            double range = 50;
			
            if (index < riderCount/2)
            {
                data.RouteDistance = Random.NextDouble(splitDistance - range, splitDistance);
                data.PowerSamples.BaseValue *= 0.5;
            }
            else
            {
                data.RouteDistance = Random.NextDouble(splitDistance, splitDistance + range);
                data.PowerSamples.BaseValue *= 1.5;
            }
        }

        /// <summary>
        /// Every rider except the last starts up to 50 behind the midpoint at half power. The last
        /// rider starts exactly at the midpoint with 1.5 times power and breaks away alone.
        /// </summary>
        private static void PrepareGroupSplit2(TestRiderData data, double routeLenght, int index, int riderCount)
        {
            double splitDistance = routeLenght / 2;
            double range = 50;
			
            if (index < riderCount - 1)
            {
                data.RouteDistance = Random.NextDouble(splitDistance - range, splitDistance);
                data.PowerSamples.BaseValue *= 0.5;
            }
            else
            {
                data.RouteDistance = splitDistance;
                data.PowerSamples.BaseValue *= 1.5;
            }
        }

        /// <summary>
        /// Two groups 100 apart, centred 50 either side of mid-route. The rear half rides at 1.5
        /// times power and the front half at half power, so the groups close up. With length 1000,
        /// the first half starts between 425 and 475 and the second half between 525 and 575.
        /// </summary>
        private static void PrepareGroupMerge1(TestRiderData data, double routeLenght, int index, int riderCount)
        {
            double range = 50;
			
            // Each group spreads 25 either side of its centre, because the draws below use range /
            // 2.
            double leftDistance = routeLenght / 2 - range;
            double rightDistance = routeLenght / 2 + range;
			
            if (index < riderCount / 2)
            {
                data.RouteDistance = Random.NextDouble(leftDistance - range / 2, leftDistance + range / 2);
                data.PowerSamples.BaseValue *= 1.5;
            }
            else
            {
                data.RouteDistance = Random.NextDouble(rightDistance - range / 2, rightDistance + range / 2);
                data.PowerSamples.BaseValue *= 0.5;
            }
        }

        /// <summary>
        /// Every rider except the last chases from around 50 before mid-route at 1.5 times power.
        /// The last rider sits exactly 50 past mid-route at half power, so the group catches it.
        /// </summary>
        private static void PrepareGroupMerge2(TestRiderData data, double routeLenght, int index, int riderCount)
        {
            double range = 50;
			
            double leftDistance = routeLenght / 2 - range;
            double rightDistance = routeLenght / 2 + range;
			
            if (index < riderCount - 1)
            {
                data.RouteDistance = Random.NextDouble(leftDistance - range / 2, leftDistance + range / 2);
                data.PowerSamples.BaseValue *= 1.5;
            }
            else
            {
                data.RouteDistance = rightDistance;
                data.PowerSamples.BaseValue *= 0.5;
            }
        }

        /// <summary>
        /// Draws a normally distributed value by the Box-Muller transform and clamps it to the
        /// range 0 to 3 * mean. It creates its own Random on each call instead of using the shared
        /// field.
        /// </summary>
        public static double NormalRandom(double mean, double deviation)
        {
            Random rand = new Random();
            // Subtracting from 1 turns the range [0, 1) into (0, 1], so Math.Log below never
            // receives zero.
            double u1 = 1.0 - rand.NextDouble();
            double u2 = 1.0 - rand.NextDouble();

            double standardNormal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0*Math.PI * u2);
            // A draw below 0 becomes 0, and a draw above three times the mean is capped there.
            return VTMath.Clamp(mean + deviation * standardNormal, 0, 3 * mean);
        }
    }
    
    /// <summary>
    /// Pairs a base level with a curve. A sample is BaseValue scaled by the curve's value at the
    /// given time.
    /// </summary>
    public class TestRiderSamples
    {
        public double BaseValue;
        public LinearSpline Curve;
        
        /// <summary>
        /// Curve must be non-null. With repeat and a positive Curve.Interval, time wraps around;
        /// for example, an Interval of 30 maps time 75 to 15, which is 1.5 on the attack curve.
        /// </summary>
        public double GetValue(double time, bool repeat = false)
        {
            double timeInCurve = time;
            if (repeat)
            {
                double interval = Curve.Interval;
                if (interval > 0)
                {
                    // The C# remainder keeps the sign of time, so a negative time stays negative
                    // after wrapping.
                    timeInCurve = time % interval;
                }
            }
            
            return BaseValue * Curve.Y(timeInCurve);
        }
    }
}
