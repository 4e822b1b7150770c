/*
 * Doubles the raw running cadence until ten doubled readings in a row reach 250 or more. From then
 * on, raw values pass through unchanged for the life of the instance.
 */
namespace Sydenor.Backend.Device
{
    public class RunningCadenceHelper
    {
        bool isSpm;
        private const int CadenceThreshold = 250;
        private const int exceededCounterThreshold = 10;
        private int exceededCounter;

        public double GetCadence(double rawCadence)
        {
            if (!isSpm)
            {
                var tmp = 2 * rawCadence;
                if (tmp >= CadenceThreshold) 
                    exceededCounter++;
                else
                    exceededCounter = 0;

                // The switch is one-way. Example: raw 130 ten times in a row returns 260 nine
                // times, then 130 on the tenth call and on every call after it.
                if (exceededCounter >= exceededCounterThreshold)
                {
                    isSpm = true;
                    return rawCadence;
                }

                return tmp;
            }

            return rawCadence;
        }
    }
}
