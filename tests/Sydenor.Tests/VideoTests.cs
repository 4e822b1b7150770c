/*
 * Exercises route video downloads for a new account. A download starts from the route detail and
 * is followed in the menu's video manager through pause, resume, completion, deletion and cancel.
 * Further tests cover a transfer the server breaks off and then retries, and a video bigger than
 * the free disk space. The constructor logs out, creates a uniquely named user, logs in and waits
 * until the route detail's download button shows. Progress and the file path come from the app's
 * RouteVideoManager through IoC inside OnPlayer, and the disk checks use that path.
 */
using System;
using System.IO;
using Caliburn.Micro;
using Sydenor.Backend.Route.Video;
using Xunit;

namespace Sydenor.Tests
{
    // Route videos as a new user downloads them: from the dashboard's route detail (Yvonand - Payerne has a 240 kB video on
    // the server, Lake Geneva Promenade one larger than any disk), then handled in the menu's video manager.
    [Collection("app")]
    public class VideoTests
    {
        /// <summary>
        /// Route id of Yvonand - Payerne. The size, 245760 bytes, is 240 × 1024, which the list
        /// shows as "240 kB".
        /// </summary>
        const int Yvonand = 78174;
        const long YvonandVideoSize = 245760;

        readonly AppFixture app;

        public VideoTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
            string name = "v" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            app.LogInToTheDashboard(user.Email, "Secret123!");
            app.WaitFor("DownloadButton");
        }

        string VideoFile => app.OnPlayer(p => IoC.Get<RouteVideoManager>().GetVideoFilePath(Yvonand));

        long DownloadedBytes => app.OnPlayer(p => IoC.Get<RouteVideoManager>().GetVideoDownloadProgress(Yvonand).DownloadedBytes);

        void OpenTheVideoManager()
        {
            app.Execute("click menuButton");
            app.WaitFor("videoButtonView");
            app.Execute("click videoButtonView");
            app.WaitFor("VideoManagerScreenDesktop");
        }

        /// <summary>
        /// Builds the expected status line of a list item. For example, Status("Paused") gives
        /// VideoListViewItem/statusLabel: Text "Paused".
        /// </summary>
        static string Status(string text) => $"VideoListViewItem/statusLabel: Text \"{text}\"";

        [Fact]
        public void AVideoDownloadsWithItsProgressPausesResumesAndIsDeletedOrCancelled()
        {
            app.Execute("click DownloadButton");
            OpenTheVideoManager();
            string list = app.WaitFor(Status("Downloading"));
            Assert.Contains("VideoListViewItem/nameLabel: Text \"Yvonand - Payerne\"", list);
            Assert.Contains("VideoListViewItem/sizeLabel: Text \"Size: 240 kB\"", list);

            app.Execute("click Pause");
            app.WaitFor(Status("Paused"));
            long paused = DownloadedBytes;
            // A paused download is partial: at least one byte and at most one byte short of the
            // whole file.
            Assert.InRange(paused, 1, YvonandVideoSize - 1);
            app.Execute("click Continue");
            // Continue switches the status back to Downloading at once, so the screen is read
            // without waiting.
            Assert.Contains(Status("Downloading"), app.Screen());
            // Allows up to 20 s for completion. A finished item offers a Select button.
            Assert.Contains("UIButton/UILabel: Text \"Select\"", app.WaitFor(Status("Downloaded"), 20f));
            Assert.Equal(YvonandVideoSize, new FileInfo(VideoFile).Length);
            // The video is stored under the fixture's data folder.
            Assert.StartsWith(app.DataRoot, VideoFile);

            app.Execute("click Delete");
            app.Execute("click Yes");
            Assert.Contains("No videos downloaded.", app.WaitFor("No videos downloaded."));
            Assert.False(File.Exists(VideoFile));

            app.Execute("click CloseButton");
            app.WaitFor("DownloadButton");
            app.Execute("click DownloadButton");
            OpenTheVideoManager();
            app.WaitFor(Status("Downloading"));
            app.Execute("click Cancel");
            app.Execute("click Yes");
            app.WaitFor("No videos downloaded.");
            // A cancelled download leaves neither the final file nor its .part file behind.
            Assert.False(File.Exists(VideoFile) || File.Exists(VideoFile + ".part"));
        }

        [Fact]
        public void ADownloadBrokenOffFailsAndItsRetryResumesIt()
        {
            // Makes the server break one transfer, so the first attempt stops partway and is
            // reported as Failed with a Retry button. After Retry, the file reaches its full size.
            app.Server.VideoBreaks = 1;
            app.Execute("click DownloadButton");
            OpenTheVideoManager();
            Assert.Contains("UIButton/UILabel: Text \"Retry\"", app.WaitFor(Status("Failed"), 20f));
            Assert.InRange(DownloadedBytes, 1, YvonandVideoSize - 1);

            app.Execute("click Retry");
            app.WaitFor(Status("Downloaded"), 20f);
            Assert.Equal(YvonandVideoSize, new FileInfo(VideoFile).Length);
            app.Execute("click Delete");
            app.Execute("click Yes");
            app.WaitFor("No videos downloaded.");
        }

        [Fact]
        public void AVideoLargerThanTheFreeSpaceIsNotDownloaded()
        {
            // Change opens the route choice. The Lake Geneva Promenade video is the one the class
            // comment calls larger than any disk, so the download is refused and the manager stays
            // empty.
            app.Execute("click Change");
            app.WaitFor("Switzerland");
            app.Execute("click Switzerland");
            app.WaitFor("Lake Geneva Promenade");
            app.Execute("click Lake Geneva Promenade");
            app.WaitFor("routeNameLabel: Text \"Lake Geneva Promenade\"");
            app.WaitFor("DownloadButton");
            app.Execute("click DownloadButton");
            Assert.Contains("There is not enough free disk space for the video.", app.WaitFor("not enough free disk space"));
            OpenTheVideoManager();
            Assert.Contains("No videos downloaded.", app.WaitFor("No videos downloaded."));
        }
    }
}
