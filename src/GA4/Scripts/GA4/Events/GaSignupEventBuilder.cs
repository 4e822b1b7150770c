/*
 * Builds the user_registration event; SetRegistrationType takes the same GaLoginType as login and
 * sends its lower-cased name as registration_type.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic
{
    public class GaSignupEventBuilder : GaEventBuilder
    {
        private const string SignupEventName = "user_registration";
        private const string SignupTypeParamName = "registration_type";

        public GaSignupEventBuilder() : base(SignupEventName) {}
        
        public GaSignupEventBuilder SetRegistrationType(GaLoginType loginType) {
            return (GaSignupEventBuilder)SetEventParam(SignupTypeParamName, loginType.ToString().ToLower());
        }
    }
}
