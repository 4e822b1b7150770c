/*
 * Builds the user_profile_setup event with no parameters; LogGaEvent adds app_name when it is
 * sent.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic {
    public class GaUserProfileSetupEventBuilder : GaEventBuilder {
        private const string UserProfileSetupEvent = "user_profile_setup";
        
        public GaUserProfileSetupEventBuilder() : base(UserProfileSetupEvent) {}
    }
}
