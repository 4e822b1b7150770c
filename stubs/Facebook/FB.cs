// Stand-in for the Facebook Unity SDK's login (Facebook.Unity.FB). Nobody is logged in on its own: a login dialog is
// answered from FB.HostLoginAccessToken, which only the host sets. With a token, the login succeeds with it (and
// IsLoggedIn turns true); without one, the user "closes the dialog" (a cancelled result). Callbacks come at once.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    sealed class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
    }

    public static class FB
    {
        // The access token the host's "user" logs in with; null means the user cancels the login dialog.
        public static string HostLoginAccessToken { get; set; }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogOut() => IsLoggedIn = false;

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var result = new LoginResult();
            string token = HostLoginAccessToken;
            if (!IsInitialized) result.Error = "FB.Init() has not been called";
            else if (string.IsNullOrEmpty(token))
            {
                result.Cancelled = true;
                result.ResultDictionary["cancelled"] = true;
            }
            else
            {
                IsLoggedIn = true;
                result.ResultDictionary["access_token"] = token;
                result.ResultDictionary["granted_permissions"] = string.Join(",", permissions ?? Enumerable.Empty<string>());
            }
            callback?.Invoke(result);
        }
    }
}
