using System;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using RenderHeads.Media.AVProVideo;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Training;
using Sydenor.UI.AR;
using Sydenor.UI.Video;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests
{
    // A ride's route video, map and AR overlay: on Yvonand - Payerne (a video set and video points) and on Passo Giau AR
    // (an AR route), ridden by a new rider with a subscription on the Bluetooth trainer stand-in.
    [Collection("app")]
    public class RideMediaTests
    {
        /// <summary>
        /// Route id passed to GetVideoFilePath; RideTests checks the same id on uploaded
        /// activities.
        /// </summary>
        const int Yvonand = 78174;

        readonly AppFixture app;
        readonly RideTests ride;

        public RideMediaTests(AppFixture app)
        {
            this.app = app;
            // The RideTests constructor calls app.LogOut(), so each test here starts logged out.
            ride = new RideTests(app);
        }

        // A new rider with the trainer stand-in connected: Connect's autoscan pairs it where nothing is paired yet.
        void LogInAsANewRider()
        {
            ride.LogInAsANewRiderWithTheSimulator();
            // If the Connect label does not show within 3 s, pairing is skipped.
            if (!app.WaitFor("Text \"Connect\"", 3f).Contains("Text \"Connect\"")) return;
            app.Execute("click Connect");
            app.WaitFor("powerSourceView/ConnectionStatusLabel: Text \"Connected", 20f);
            app.Execute("click CloseButton");
            // Waits for the power source view to close so later clicks reach the dashboard.
            app.WaitFor(s => !s.Contains("powerSourceView"));
        }

        // Rides with the trainer stand-in measuring the rider's power; the rider stops pedalling and ends the ride, whatever failed.
        void Ride(string mode, string dialogTitle, Action during)
        {
            // Set before StartTheRide, which waits for the ride time to leave 00:00:00.
            app.Execute("ble power 180");
            app.Execute("ble cadence 85");
            try
            {
                ride.StartTheRide(mode, dialogTitle);
                during();
            }
            finally
            {
                // Zeroed before ending, so later tests in the collection start from a stopped
                // trainer.
                app.Execute("ble power 0");
                app.Execute("ble cadence 0");
                ride.EndTheRide();
            }
        }

        /// <summary>
        /// Looked up again on each access; FindObjectOfType gives null when no RouteVideo is in the
        /// scene.
        /// </summary>
        static RouteVideo Video => UnityEngine.Object.FindObjectOfType<RouteVideo>();

        // the ride under way (rides that were prepared but never started stay in the manager)
        static RouteTraining Training => IoC.Get<TrainingManager>().GetTraining<RouteTraining>(t => t.InProgress);

        void SelectTheArRoute()
        {
            app.Execute("click Change");
            app.WaitFor("Switzerland");
            app.Execute("click searchButton");
            app.Execute("type UIInputField giau");
            app.WaitFor("Passo Giau AR");
            app.Execute("click Passo Giau AR");
            app.WaitFor("routeNameLabel: Text \"Passo Giau AR\"");
        }

        [Fact]
        public void TheRouteVideoPlaysAtTheRidersDistanceAndTheMapShowsTheRidersPinMoving()
        {
            LogInAsANewRider();
            Ride("Training", "Ready to ride?", () =>
            {
                // "never" does not appear, so this is a plain 4 s wait for the rider to get going.
                app.WaitFor("never", 4f);
                // Read in one OnPlayer call, so the distance and the video frame come from the
                // same moment.
                var (distance, videoDistance, playing) = app.OnPlayer(p =>
                {
                    var sync = Video.VideoPlayerControl.VideoSyncSource;
                    return (Training.MainRider.LapDistance, sync.GetDistanceForVideoFrame(Video.VideoPlayer.CurrentFrame), !Video.VideoPlayer.IsPaused);
                });
                Assert.True(playing);
                Assert.True(distance > 10, $"the rider rode {distance} m");
                // A rider at 40 m needs the frame's distance between 37 and 43 m.
                Assert.InRange(videoDistance, distance - 3, distance + 3);

                app.Execute("click ChangeViewButton");
                // Reads the rider's map pin position after the view switch.
                Vector2 Pin() => app.OnPlayer(p => ((RectTransform)GameObject.Find("MainRiderPin 1").transform).anchoredPosition);
                app.WaitFor("never", 1.5f);
                var before = Pin();
                app.WaitFor("never", 2f);
                // The pin must move more than 1 unit over the 2 s wait.
                Assert.True(Vector2.Distance(before, Pin()) > 1, $"the pin stayed at {before}");
            });
        }

        [Fact]
        public void OnAnArRouteTheOverlayPlacesTheVirtualPartnerAndTheRiderAtTheirDistances()
        {
            LogInAsANewRider();
            SelectTheArRoute();
            app.Execute("click Edit");
            app.WaitFor("zoe");
            app.Execute("click zoe");
            app.Execute("click CloseButton");
            // Confirms the partner pick took effect before the ride.
            Assert.Contains("1 virtual partner", app.WaitFor("1 virtual partner"));

            Ride("Time trial", "Start the time trial?", () =>
            {
                app.WaitFor("never", 3f);
                app.OnPlayer(p =>
                {
                    var ar = UnityEngine.Object.FindObjectOfType<TrainingARController>();
                    Assert.NotNull(ar);
                    var riders = Training.AllRiders.ToList();
                    // Two riders: the new rider and zoe.
                    Assert.Equal(2, riders.Count);
                    foreach (var rider in riders)
                    {
                        Assert.True(ar.TryGetArRider(rider.Id, out var arRider), $"no AR rider for {rider.Id}");
                        // Precision 0 compares both distances rounded to whole metres.
                        Assert.Equal(rider.RouteDistance, arRider.RouteDistance, 0);
                        Assert.True(arRider.isActiveAndEnabled);
                    }
                    // At least one AR rider uses a RiderFemale model.
                    Assert.Contains(ar.ArRiders, r => r.name.StartsWith("RiderFemale"));
                    // First and last AR riders must not sit at the same spot.
                    Assert.NotEqual(ar.ArRiders.First().transform.position, ar.ArRiders.Last().transform.position);
                    // OnPlayer needs a value to return.
                    return 0;
                });
            });
        }

        [Fact]
        public void ARideAfterTheVideoManagerDownloadedTheVideoPlaysTheLocalFile()
        {
            LogInAsANewRider();
            app.WaitFor("DownloadButton");
            app.Execute("click DownloadButton");
            app.Execute("click menuButton");
            app.WaitFor("videoButtonView");
            app.Execute("click videoButtonView");
            // Allows up to 40 s for the download to finish.
            Assert.Contains("VideoListViewItem/statusLabel: Text \"Downloaded\"", app.WaitFor("VideoListViewItem/statusLabel: Text \"Downloaded\"", 40f));
            app.Execute("click CloseButton");
            app.WaitFor(s => !s.Contains("VideoManagerScreenDesktop"));
            app.Execute("click CloseButton");
            app.WaitFor(s => !s.Contains("MenuScreen"));
            try
            {
                // Read before the ride so it can be compared with the MediaPlayer's path.
                string file = app.OnPlayer(p => IoC.Get<RouteVideoManager>().GetVideoFilePath(Yvonand));
                Ride("Training", "Ready to ride?", () => app.OnPlayer(p =>
                {
                    // A local file, not a stream.
                    Assert.Equal(VideoSource.File, Video.VideoSource);
                    Assert.Equal(file, Video.GetComponentInChildren<MediaPlayer>().m_VideoPath);
                    Assert.True(Video.Prepared);
                    return 0;
                }));
            }
            finally
            {
                // Deletes the downloaded video whatever happened, so later rides do not find a
                // local file.
                app.Execute("click menuButton");
                app.WaitFor("videoButtonView");
                app.Execute("click videoButtonView");
                app.WaitFor("VideoManagerScreenDesktop");
                app.Execute("click Delete");
                app.Execute("click Yes");
                app.WaitFor("No videos downloaded.");
                app.Execute("click CloseButton");
                app.WaitFor(s => !s.Contains("VideoManagerScreenDesktop"));
                app.Execute("click CloseButton");
            }
        }

        [Fact]
        public void AnArRouteWhoseArFileCannotBeDownloadedDoesNotStart()
        {
            LogInAsANewRider();
            SelectTheArRoute();
            // Removes cached files matching the pattern so Start has to download the AR file
            // again.
            foreach (string cached in Directory.GetFiles(app.DataRoot, "90210_*", SearchOption.AllDirectories))
                File.Delete(cached);
            // Reset in finally because the server is shared with the rest of the collection.
            app.Server.ArFilesFail = true;
            try
            {
                app.Execute("click Start");
                Assert.Contains("The video data could not be downloaded.", app.WaitFor("The video data could not be downloaded.", 20f));
                // The training screen must not have opened.
                Assert.DoesNotContain("TrainingScreenDesktop", app.Screen());
            }
            finally
            {
                app.Server.ArFilesFail = false;
            }
        }
    }
}
