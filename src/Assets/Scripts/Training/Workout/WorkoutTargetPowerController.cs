using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Workout
{
   
   // Ramps the target power up from a seed value when the rider's instant power is low,
   // in order to let the rider get into the target zone conveniently.
   public class WorkoutTargetPowerController
   {
      /// <summary>
      /// Null means no ramp is active.
      /// </summary>
      private double? lowPowerRampUpStartTime = null;
      private readonly IClock clock;
      private static readonly NLogger log = SydenorLogger.GetLogger();
      
      private static bool Debug => log.IsDebugEnabled;

      public int PowerSeed { get; }
      public int LowInstantPower { get; }
      public double RampUpTimespan { get; }

      public WorkoutTargetPowerController(IClock clock, int lowPower, int powerSeed, double rampUpTimespan)
      {
         this.clock = clock != null ? clock : throw new ArgumentNullException(nameof(clock), "Clock instance can not be null");
         LowInstantPower = lowPower;
         PowerSeed = powerSeed;
         // The timespan divides the elapsed time in the ramp, so it must be positive.
         if (rampUpTimespan <= 0.0)
         {
            throw new ArgumentException("Ramp up timespan must be bigger then 0", nameof(rampUpTimespan));
         }
         
         RampUpTimespan = rampUpTimespan;
      }

      public double SafeTargetPower(double targetPower, double? instantPower)
      {
         // When target power is smaller than seed, ramp not needed.
         if (targetPower < PowerSeed || !instantPower.HasValue)
         {
            lowPowerRampUpStartTime = null;
            return targetPower;
         }

         var instantTime = clock.Now.TotalSeconds;
         
         // detected start of ramping :: low instant power is seen
         if (instantPower.Value <= LowInstantPower)
         {
            if(Debug) log.Debug($"Target Power ramp up start detected. Instant power [{instantPower}] - target power [{targetPower}] - Ramp up target power seed [{PowerSeed}]");
            
            lowPowerRampUpStartTime = instantTime;
            return PowerSeed;
         }

         if (lowPowerRampUpStartTime.HasValue)
         {
            var duration = instantTime - lowPowerRampUpStartTime.Value;

            // ramping is in progress
            if (duration < RampUpTimespan)
            {
               // Example: seed 50, target 250, timespan 10 s, 5 s elapsed gives 150. The int cast
               // truncates.
               var current =(int)VTMath.Lerp(PowerSeed, targetPower, duration / RampUpTimespan);
               if(Debug) log.Debug($"Target Power ramp up applied. Instant power [{instantPower}] - target power [{targetPower}] - Ramp up target power  [{current}]");
               return current;
            }

            if(Debug) log.Debug($"Target Power ramp up finished. Instant power [{instantPower}] - target power [{targetPower}]");
            // target reached, finish ramping
            lowPowerRampUpStartTime = null;
         }

         // After the ramp ends, the target passes through until another low reading starts a new
         // ramp.
         return targetPower;
      }
   }
}
