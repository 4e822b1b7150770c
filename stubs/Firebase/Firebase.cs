// Stand-in for the Firebase Unity SDK's app and auth parts (Firebase, Firebase.Auth). The dependency check reports
// Available and apps can be created, but nobody is ever signed in: CurrentUser stays null and nothing is asked of any server.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableDisabled,
        UnavailableInvalid,
        UnavilableMissing,
        UnavailablePermission,
        UnavailableUpdaterequired,
        UnavailableUpdating,
        UnavailableOther
    }

    public enum InitResult { Success, FailedMissingDependency }

    public class InitializationException : Exception
    {
        public InitializationException(InitResult result, string message) : base(message) { InitResult = result; }

        public InitResult InitResult { get; }
    }

    public sealed class AppOptions
    {
        public string ApiKey { get; set; }
        public string AppId { get; set; }
        public string ProjectId { get; set; }
    }

    public sealed class FirebaseApp
    {
        FirebaseApp(AppOptions options) { Options = options; }

        public AppOptions Options { get; }

        /// <summary>
        /// This stub always reports Available at once without checking anything, unlike the
        /// Firebase SDK, which on Android checks Google Play services and may try to update them.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);

        public static FirebaseApp Create(AppOptions options) => new FirebaseApp(options ?? new AppOptions());
    }
}

namespace Firebase.Auth
{
    public sealed class FirebaseUser
    {
        public string UserId { get; internal set; }
    }

    public sealed class FirebaseAuth
    {
        static readonly Dictionary<FirebaseApp, FirebaseAuth> auths = new Dictionary<FirebaseApp, FirebaseAuth>();

        FirebaseAuth(FirebaseApp app) { App = app; }

        public FirebaseApp App { get; }

        // Nobody signs in through the stand-in.
        public FirebaseUser CurrentUser => null;

        public event EventHandler StateChanged;

        public static FirebaseAuth GetAuth(FirebaseApp app)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            lock (auths)
            {
                if (!auths.TryGetValue(app, out var auth)) auths[app] = auth = new FirebaseAuth(app);
                return auth;
            }
        }
    }
}
