using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.UI.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.UI.WebBrowser;
using UnityEngine.Purchasing;
using Xunit;

namespace Sydenor.Tests
{
    // The licence as a new user meets it on the macOS player: the dashboard's Upgrade (this platform has no store
    // subscription manager, so the web page of the licence), the subscription check at a ride's start, a store receipt
    // bound by the server, and the Braze web SDK's page in the embedded browser.
    [Collection("app")]
    public class SubscriptionTests : IDisposable
    {
        /// <summary>
        /// The text shown when the subscription check refuses a start; StartGoesOnPastTheCheck
        /// stops waiting when it appears.
        /// </summary>
        const string Expired = "Your trial has expired. Subscribe to get full access.";

        readonly AppFixture app;

        public SubscriptionTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        // Back on the login screen, where the scene starts, for the tests that follow.
        public void Dispose()
        {
            app.LogOut();
        }

        Server.User LogInAsANewUser()
        {
            var user = app.LogInAsANewUser();
            // Waits for the dashboard, so each test starts with it loaded.
            app.WaitFor("live riders");
            return user;
        }

        // A paired trainer: the simulator's device as the power source (or the speed source of a run).
        void PairADevice(DeviceSourceType source, int simulatorDevice)
        {
            app.OnPlayer(p =>
            {
                var devices = IoC.Get<DeviceSetManager>();
                var simulator = devices.SimulatorDeviceAdapter;
                devices.SetSource(source, simulator.CreateDevice(simulator.GenerateDiscoveredDevice(simulatorDevice)));
                // The value is ignored; OnPlayer needs a result.
                return 0;
            });
        }

        // Clicks the route tab's Start (or the event's action button); returns whether the start went on past the
        // subscription check, through the route's or event's steps, to its multiplayer server (the last step before the ride's screen).
        bool StartGoesOnPastTheCheck(string button = "StartButton")
        {
            var requests = new List<string>();
            // Log lines may arrive on another thread, so the list is locked on every add and read.
            Action<string> log = line => { lock (requests) requests.Add(line); };
            app.Server.Logged += log;
            try
            {
                bool serverAsked() { lock (requests) return requests.Any(r => r.StartsWith("GET /multiplayer/server")); }
                app.Execute("click " + button);
                // The wait ends on either outcome, the multiplayer server request or the expired
                // text, and lasts at most 20 seconds.
                app.WaitFor(s => serverAsked() || s.Contains(Expired), 20f);
                // The result comes from the requests and not from the screen, so the expired text
                // alone gives false.
                return serverAsked();
            }
            finally
            {
                // Removed in finally, so requests from later tests never reach this list.
                app.Server.Logged -= log;
            }
        }

        [Fact]
        public void UpgradeOpensTheWebPageOfTheLicence()
        {
            var user = LogInAsANewUser();

            Assert.Contains("SubscriptionButton/UILabel: Text \"Upgrade\"", app.Screen());
            Assert.Null(app.OnPlayer(p => IoC.Get<IapSubscriptionManager>()));
            // Counts the URLs opened before the click, so only those the click opens are checked;
            // Single fails if it opened none or more than one.
            int opened = app.OnPlayer(p => UnityEngine.Application.OpenedUrls.Count);
            app.Execute("click Upgrade");

            string url = app.OnPlayer(p => UnityEngine.Application.OpenedUrls.Skip(opened).Single());
            // The trailing "&" requires more query parameters after the username.
            Assert.StartsWith(app.Server.Url + "web/redirect/access?actionto=5&username=" + user.Username + "&", url);
            Assert.DoesNotContain("SubscriptionDialog", app.Screen());
        }

        [Fact]
        public void ACyclingRideNeedsASubscriptionButARunDoesNot()
        {
            LogInAsANewUser();
            PairADevice(DeviceSourceType.CyclingPower, 0);

            // A new account has no subscription, so a cycling start stops at the check.
            Assert.False(StartGoesOnPastTheCheck());
            Assert.Contains(Expired, app.Screen());
            Assert.DoesNotContain("TrainingScreen", app.Screen());

            app.Execute("click Running");
            app.WaitFor("IronMan Barcelona Running Course");
            // A run needs a speed source rather than a power source.
            PairADevice(DeviceSourceType.RunningSpeed, 1);
            Assert.True(StartGoesOnPastTheCheck());
        }

        [Fact]
        public void AFreeEventStartsWithoutASubscription()
        {
            var sprint = app.Server.Store.FindEvent(505);
            // The event's seeded start is kept and restored in finally, because the server's store
            // is shared with later tests.
            var start = sprint.StartUtc;
            sprint.StartUtc = DateTime.UtcNow.AddSeconds(80); // entering: its action button registers and starts
            try
            {
                LogInAsANewUser();
                PairADevice(DeviceSourceType.CyclingPower, 0);
                app.Execute("click Events");
                app.WaitFor("Free Friday Sprint");
                app.Execute("click Free Friday Sprint");
                // An event is started from its page's ActionButton, not from the route tab's
                // StartButton.
                Assert.True(StartGoesOnPastTheCheck("ActionButton"));
            }
            finally
            {
                sprint.StartUtc = start;
            }
        }

        // What IapSubscriptionManager does where a store sells the subscription: a purchase that the test approves, its
        // App Store receipt bound to the user by the server, the user refreshed.
        [Fact]
        public void AReceiptOfTheStoreGivesTheSubscriptionAndTheRideStarts()
        {
            var user = LogInAsANewUser();
            PairADevice(DeviceSourceType.CyclingPower, 0);
            string receipt = BuyInTheStore();

            // The server answers with the id of the user it bound the receipt to.
            Assert.Equal(user.Id, app.OnPlayer(p => Run(new ApiOperationBindAppStoreSubscription(receipt).SendAsync(true))));
            app.OnPlayer(p => Run(IoC.Get<IUserManager>().RefreshUser()));

            // Waits until Upgrade is gone and then asserts it, so a timeout fails the test.
            Assert.DoesNotContain("Upgrade", app.WaitFor(s => !s.Contains("Upgrade")));
            Assert.True(StartGoesOnPastTheCheck());
        }

        [Fact]
        public void TheServerRefusesAReceiptThatTheStoreDidNotIssue()
        {
            var user = LogInAsANewUser();
            // A base64 text that the store did not issue; the Guid makes it different on every
            // run.
            string forged = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("TEST RECEIPT TEST-" + Guid.NewGuid().ToString("N")));

            var refused = Assert.Throws<ApiErrorException>(() => app.OnPlayer(p => Run(new ApiOperationBindAppStoreSubscription(forged).SendAsync(true))));
            Assert.Equal((int)BindingFailureReason.SubscriptionVerificationFailed, refused.Error.Code);
            // A refused receipt must leave no subscription stored and the Upgrade button shown.
            Assert.Null(app.Server.Store.FindById(user.Id).SubscriptionType);
            Assert.Contains("Upgrade", app.Screen());
        }

        [Fact]
        public void BrazeGetsTheUserAfterLogInHandsOnAContentCardAndEndsAtLogOut()
        {
            var user = LogInAsANewUser();
            var page = app.OnPlayer(p => UnityEngine.Object.FindObjectOfType<BrazeWebAdapter>());
            // The Braze user id is the MD5 of the email; InitializeBraze must get it as its third
            // argument.
            string brazeId = Backend.Utils.SimpleHasher.Md5Simple(user.Email, System.Text.Encoding.UTF8);

            Assert.Contains($"InitializeBraze(null, null, \"{brazeId}\")", app.Execute("page"));

            var handled = new List<string>();
            // Handled messages show only in Unity's log; the threaded callback can run off the
            // main thread, hence the lock.
            UnityEngine.Application.LogCallback log = (text, stack, type) => { if (text.Contains("Handled Braze")) lock (handled) handled.Add(text); };
            UnityEngine.Application.logMessageReceivedThreaded += log;
            try
            {
                const string card = "page SendMessageToUnity {\"Head\":\"card002\",\"Json\":\"{\\\"title\\\":\\\"Ride more\\\"}\"}";
                // The page command returns nothing, so the handling is checked through the log.
                Assert.Equal("", app.Execute(card));
                lock (handled) Assert.Contains("Handled BrazeCard002Message PayLoad: {\"title\":\"Ride more\"}", Assert.Single(handled));

                app.LogOut();
                // After log out the last call must be DestroyBraze, and the same card sent again
                // must not be handled, leaving one entry.
                Assert.Equal("DestroyBraze", app.OnPlayer(p => page.CalledFunctions.Last().name));
                app.Execute(card);
                lock (handled) Assert.Single(handled);
            }
            finally
            {
                UnityEngine.Application.logMessageReceivedThreaded -= log;
            }
        }

        // Runs frames until the task ends; its result.
        static T Run<T>(System.Threading.Tasks.Task<T> task)
        {
            // At most 300 frames are run; GetResult rethrows the task's exception itself, not
            // wrapped in an AggregateException.
            for (int i = 0; i < 300 && !task.IsCompleted; i++) UnityEngine.PlayerLoop.RunFrame(Player.Player.FrameTime);
            return task.GetAwaiter().GetResult();
        }

        // A purchase of the subscription in the store, approved by the test; the App Store receipt of it.
        static string BuyInTheStore()
        {
            var store = new StoreBuyer();
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProduct("eu.evrinia.sydenor.ios_subscription_monthly_v2", ProductType.Subscription);
            UnityPurchasing.Initialize(store, builder);
            // Approval is on only around this purchase and is turned off in finally, so no other
            // purchase is approved.
            StandardPurchasingModule.TestOnlyApprovePurchases(true);
            try
            {
                store.Controller.InitiatePurchase("eu.evrinia.sydenor.ios_subscription_monthly_v2");
            }
            finally
            {
                StandardPurchasingModule.TestOnlyApprovePurchases(false);
            }
            // Read right after InitiatePurchase, so ProcessPurchase must have run before that call
            // returned.
            return store.Receipt;
        }

        /// <summary>
        /// Initialization and purchase failures throw, so the test fails instead of going on with a
        /// null receipt.
        /// </summary>
        sealed class StoreBuyer : IStoreListener
        {
            public IStoreController Controller;
            IAppleExtensions apple;
            public string Receipt;

            public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
            {
                Controller = controller;
                apple = extensions.GetExtension<IAppleExtensions>();
            }

            public void OnInitializeFailed(InitializationFailureReason error) => throw new InvalidOperationException(error.ToString());

            public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
            {
                Receipt = apple.GetTransactionReceiptForProduct(e.purchasedProduct);
                // Complete tells the purchasing module that the purchase is finished and need not
                // be delivered again.
                return PurchaseProcessingResult.Complete;
            }

            public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) => throw new InvalidOperationException(reason.ToString());
        }
    }
}
