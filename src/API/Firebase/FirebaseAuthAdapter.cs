/*
 * Starts Firebase asynchronously, then tracks which Firebase user is signed in.
 * InitializeFirebaseAuth starts the dependency check. When the check reports Available, the
 * continuation creates the app from AppConfig values, gets its auth object, subscribes
 * AuthStateFirebaseChanged and runs it once. The handler compares the auth's current user with the
 * stored one and logs sign-in and sign-out changes.
 */
using System;
using AiUnity.NLog.Core;
using Firebase;
using Firebase.Auth;
using PeldaRia.Logging;
using Sydenor.Backend.Settings;
using UnityEngine;
using AppOptions =Firebase.AppOptions;
using Debug = UnityEngine.Debug;

namespace Sydenor.Backend.Firebase
{
    public class FirebaseAuthAdapter : IFirebaseAuthAdapter
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private FirebaseAuth firebaseAuth;
        private FirebaseUser firebaseLoggedUser;
        private FirebaseApp firebaseApp;

        public void InitializeFirebaseAuth()
        {
            try
            {
                InitializeFirebaseAppAndStart();
            }
            catch (InitializationException e)
            {
                Debug.LogError("InitializeFirebase encountered an error: " + e);
            }
        }

        private void AuthStateFirebaseChanged(object sender, EventArgs eventArgs)
        {
            var user = firebaseAuth.CurrentUser;

            // The same reference means nothing changed, so nothing is logged.
            if (user == firebaseLoggedUser) return;

            // Signed in means a different, non-null user, so null to a user counts as a sign-in. A
            // change to null is treated as a sign-out.
            var signedIn = firebaseLoggedUser != user && user != null;

            if (!signedIn && firebaseLoggedUser != null)
            {
                log.Info("Signed out Firebase user: " + firebaseLoggedUser.UserId);
            }

            firebaseLoggedUser = user;

            if (signedIn) Debug.LogError("Signed in Firebase user: " + firebaseLoggedUser.UserId);
        }

        private void InitializeFirebaseAppAndStart()
        {
            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
                var dependencyStatus = task.Result;

                if (dependencyStatus == DependencyStatus.Available)
                {
                    AppOptions options = new AppOptions
                    {
                        ApiKey = AppConfig.FirebaseApiKey,
                        AppId = AppConfig.FirebaseAppId,
                        ProjectId = AppConfig.FirebaseProjectId,
                    };

                    firebaseApp = FirebaseApp.Create(options);
                    firebaseAuth = FirebaseAuth.GetAuth(firebaseApp);

                    firebaseAuth.StateChanged += AuthStateFirebaseChanged;
                    // Called once directly so that a user already signed in when auth starts is
                    // recorded before any StateChanged event arrives.
                    AuthStateFirebaseChanged(this, null);

                    Debug.Log("FirebaseAuth initialized");
                }
                else
                {
                    Debug.LogError(string.Format("Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                }
            });
        }
    }
}
