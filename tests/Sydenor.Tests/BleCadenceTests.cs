using Sydenor.Backend.Device.Ble.Characteristic;
using Xunit;

namespace Sydenor.Tests
{
    // Cadence from the BLE crank revolution data that a ride reads from the trainer or power meter.
    public class BleCadenceTests
    {
        [Fact]
        public void CrankFrequencyCountsAcrossTheSixteenBitWrap()
        {
            var last = new CrankRevolution { Count = 65530, Time = 65000 };
            // The count wraps from 65530 to 4, which is 10 revolutions. The time unit is 1/1024 s,
            // so 5 * 1024 ticks is 5 s, and the unchecked cast wraps 70120 to 4584. That gives 10
            // / 5 s = 2.0 Hz.
            var next = new CrankRevolution { Count = 4, Time = unchecked((ushort)(65000 + 5 * 1024)) };

            Assert.Equal(2.0, BleMathHelper.CrankFrequency(last, next), 6);
            // Two equal samples (no time has passed) and a missing previous sample both give NaN.
            Assert.True(double.IsNaN(BleMathHelper.CrankFrequency(last, last)));
            Assert.True(double.IsNaN(BleMathHelper.CrankFrequency(null, next)));
        }
    }
}
