/*
 * Builds the user_login event; SetLoginType stores the GaLoginType member name, lower-cased, under
 * login_type.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic
{
    public class GaLoginEventBuilder : GaEventBuilder
    {
        private const string LoginEventName = "user_login";
        private const string LoginTypeParamName = "login_type";

        public GaLoginEventBuilder() : base(LoginEventName) {}
        
        public GaLoginEventBuilder SetLoginType(GaLoginType loginType) {
            return (GaLoginEventBuilder)SetEventParam(LoginTypeParamName, loginType.ToString().ToLower());
        }
    }
}
