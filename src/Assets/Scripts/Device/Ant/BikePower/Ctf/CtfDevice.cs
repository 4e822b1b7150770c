/*
 * Handles pages from a crank torque frequency power sensor. Main data pages go to
 * CrankTorqueFrequencyComputation, and SampleChanged fires each time it reports a processed
 * sample. Calibration responses feed a five-value offset buffer; once the buffer is full, near any
 * current offset and steady, its value becomes the computation's offset. A page whose first byte
 * is not 1 ends a calibration run and clears the buffer.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Utils;
using AiUnity.NLog.Core;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public class CtfDevice
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Debug logging needs both an enabled debug level and one of the adapter debug flags.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        private readonly CrankTorqueFrequencyComputation pageProcessor = new CrankTorqueFrequencyComputation();
        private readonly RollingMovingAverage ma = new RollingMovingAverage(OffsetBufferSize);

        private WeakEvent<EventHandler<CrankTorqueFrequencyComputation>> sampleChanged;

        public event EventHandler<CrankTorqueFrequencyComputation> SampleChanged
        {
            add => this.sampleChanged += value;
            remove => this.sampleChanged -= value;
        }

        private bool offsetCalibrationInProgress;

        /// <summary>
        /// Switching to false clears the offset buffer so the next run starts empty; setting the
        /// same value does nothing.
        /// </summary>
        private bool OffsetCalibrationInProgress
        {
            get => this.offsetCalibrationInProgress;
            set
            {
                if (value == this.offsetCalibrationInProgress) return;
                if (!value)
                {
                    this.ma.Clear();
                }
                this.offsetCalibrationInProgress = value;
            }
        }

        /// <summary>
        /// Number of offsets needed before a new offset can be accepted.
        /// </summary>
        private const int OffsetBufferSize = 5;
        /// <summary>
        /// Largest variance of the buffered offsets that still counts as steady.
        /// </summary>
        private const int MaxAllowedOffsetVariance = 16;
        /// <summary>
        /// Largest distance between the buffer value and the current offset before new readings are
        /// ignored.
        /// </summary>
        private const int MaxAllowedAvgOffsetDiff = 200;

        public CtfDevice(EventHandler<CrankTorqueFrequencyComputation> sampleChanged)
        {
            this.SampleChanged += sampleChanged;
        }

        public void Release()
        {
            // Detaches every subscriber, including the one given to the constructor.
            this.sampleChanged.RemoveAllHandlers();
        }

        public void ProcessPageValue(BasePageValue pageValue)
        {
            // This check runs before dispatch, so a main data page arriving during a calibration
            // run clears the buffer first.
            if (OffsetCalibrationInProgress && pageValue.RawData[0] != 1)
            {
                this.OffsetCalibrationInProgress = false;
            }
            switch (pageValue)
            {
                case CtfMainDataPageValue ctfPage:
                    this.ProcessCrankTorqueFrequencyPage(ctfPage);
                    break;
                case CtfCalibrationResponseMainDataPageValue ctfCalibrationPage:
                    this.ProcessCtfCalibrationResponse(ctfCalibrationPage);
                    break;
                default:
                    // Page types other than the two handled ones throw.
                    throw new ArgumentException($"Wrong page to precess: {pageValue.RawData}", nameof(pageValue));
            }
        }

        private void ProcessCrankTorqueFrequencyPage(CtfMainDataPageValue ctfPage)
        {
            if (this.pageProcessor.Process(ctfPage.CrankTorqueFrequency))
            {
                // Handlers receive this device and the shared computation object, not a copy of
                // the sample.
                ExceptionUtils.SafeInvoke(this.sampleChanged, new object[] { this, this.pageProcessor }, log);
            }
        }

        private void ProcessCtfCalibrationResponse(CtfCalibrationResponseMainDataPageValue response)
        {
            if (Debug)
            {
                log.Debug($"{nameof(CtfCalibrationResponseMainDataPageValue)} received, offset: {response.Offset}");
            }
            
            // Marks a run in progress so that a different page type later clears the buffer.
            this.OffsetCalibrationInProgress = true;
            this.ma.Push(response.Offset);

            // Nothing is decided until five offsets have been buffered.
            if (this.ma.Buffer.Count != OffsetBufferSize)
            {
                return;
            }
            if (this.pageProcessor.Offset.HasValue)
            {
                // A buffer value more than 200 away from the current offset is ignored, and the
                // buffer is kept rather than cleared.
                if (Math.Abs(this.pageProcessor.Offset.Value - this.ma.Value) > MaxAllowedAvgOffsetDiff)
                {
                    return;
                }
            }

            // Example: with ma.Value 500 and buffered offsets 500, 502, 498, 504 and 496, the
            // squared differences sum to 40, and 40 / 5 gives 8, which is within 16, so the offset
            // is accepted.
            var variance = this.ma.Buffer.Sum(item => Math.Pow(this.ma.Value - item, 2)) / OffsetBufferSize;
            if (variance <= MaxAllowedOffsetVariance)
            {
                this.pageProcessor.Offset = (uint) this.ma.Value;
                // Clearing means the next update needs five fresh responses.
                this.ma.Clear();
            }
        }
    }
}
