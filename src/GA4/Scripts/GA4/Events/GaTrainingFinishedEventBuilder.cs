/*
 * Builds the training_finish event with no parameters; LogGaEvent adds app_name when it is sent.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic {
    public class GaTrainingFinishedEventBuilder : GaEventBuilder {
        private const string TrainingFinishedEvent = "training_finish";
        
        public GaTrainingFinishedEventBuilder() : base(TrainingFinishedEvent) {}
    }
}
