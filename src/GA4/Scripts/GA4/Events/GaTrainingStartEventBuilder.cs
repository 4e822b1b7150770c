/*
 * Builds the training_start event with no parameters; LogGaEvent adds app_name when it is sent.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic {
    public class GaTrainingStartEventBuilder : GaEventBuilder {
        private const string TrainingStartEvent = "training_start";
        
        public GaTrainingStartEventBuilder() : base(TrainingStartEvent) {}
    }
}
