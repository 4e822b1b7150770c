/*
 * Message that FeatureManager publishes when fetched flags differ from the previous set. It is
 * given copies, so these sets are not the manager's own.
 */
using System.Collections.Generic;
using Caliburn.Micro;

namespace Sydenor.Backend.Feature {
    public class FeatureFlagsChangedMessage {
        public SortedSet<FeatureFlag> OldSet { get; }

        public SortedSet<FeatureFlag> NewSet { get; }

        public FeatureFlagsChangedMessage(SortedSet<FeatureFlag> oldSet, SortedSet<FeatureFlag> newSet) {
            OldSet = oldSet;
            NewSet = newSet;
        }
    }
}
