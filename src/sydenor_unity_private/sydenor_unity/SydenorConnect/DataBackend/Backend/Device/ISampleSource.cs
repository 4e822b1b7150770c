/*
 * Contract for a source of training samples: its supported attributes, current values overall or
 * per attribute, and a change event for each sample.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Provides training samples.
    /// </summary>
    public interface ISampleSource
    {
        event EventHandler<TrainingSample> SampleChanged;

        IEnumerable<SydenorAttribute> SupportedAttributes { get; }

        IEnumerable<TrainingSample> CurrentValues { get; }

        TrainingSample CurrentValue(SydenorAttribute attribute);
    }
}
