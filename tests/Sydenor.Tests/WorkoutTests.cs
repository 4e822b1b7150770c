/*
 * Tests the Workouts screen as the fixed rider account sees it, against the test server's store.
 * It covers the categories and recommended strip, a workout's detail with its route and similar
 * workouts, favourites kept across a restart, and own workouts imported from course files. Every
 * test logs out and back in as the same rider, so server state that a test changes is either
 * restored in a finally block or kept apart by unique file names. An import writes a generated
 * course file into a fresh folder and gives its path to the app with the file command. It then
 * presses Add workout and finds the result among the store's own workouts by its importedfrom file
 * name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Caliburn.Micro;
using Sydenor.Backend.Workout;
using Xunit;

namespace Sydenor.Tests
{
    // The Workouts screen from the dashboard as the rider uses it: categories, the recommended strip with the TrainingPeaks
    // workouts of the day, a workout's detail and route, favourites, own workouts imported from .mrc / .erg files.
    [Collection("app")]
    public class WorkoutTests
    {
        const int Rider = 1001;
        readonly AppFixture app;

        public WorkoutTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
            app.LogInToTheDashboard("rider@sydenor.test", "Rider123!");
        }

        string OpenWorkouts()
        {
            app.Execute("click WorkoutButton");
            // A recommended card titled Sweet Spot 3x10 appears only once the screen and its strip
            // have loaded. The dump is returned for the assertions.
            return app.WaitFor("recommendedWorkoutsScrollView/Viewport/Content/WorkoutCardBig/foreground/titleLabel: Text \"Sweet Spot 3x10\"");
        }

        /// <summary>
        /// Keeps only the lines of the category grid's cards. This way the asserts about a category
        /// ignore the recommended strip, which can show the same titles.
        /// </summary>
        static string Grid(string screen) => string.Join("\n", screen.Split('\n').Where(l => l.Contains("SelectWorkoutScreen/contentScrollView/Viewport/Content/WorkoutCardSmall/")));

        // A workout file made for the run, in a folder of its own; returns its path.
        string WriteFile(string name, string content)
        {
            // A new GUID-named folder for each file keeps repeated names such as tempo.mrc apart
            // between tests and runs.
            string dir = Path.Combine(app.DataRoot, "files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Builds the text of a course file: a header naming the unit column (PERCENT or WATTS),
        /// then one tab-separated minutes and value line per point. Invariant formatting keeps a
        /// decimal point in any culture, so (5, 100) is written as "5.00\t100". As the .erg test
        /// shows, two points with the same value bound one segment: (0, 120) and (10, 120) become
        /// 600 s at 120.
        /// </summary>
        static string Course(string name, string unit, params (double Minutes, int Value)[] points) =>
            "[COURSE HEADER]\nVERSION = 2\nUNITS = ENGLISH\nDESCRIPTION = Made for the run\nFILE NAME = " + name + "\nMINUTES " + unit + "\n[END COURSE HEADER]\n[COURSE DATA]\n"
            + string.Concat(points.Select(p => FormattableString.Invariant($"{p.Minutes:0.00}\t{p.Value}\n"))) + "[END COURSE DATA]\n";

        // Picks the file in the file browser of the Add workout button; returns the screen once the import has answered.
        string Import(string path, string awaited = "UploadWorkoutDialog")
        {
            // The path is given before the click, so the browser that Add workout opens receives
            // it.
            app.Execute("file " + path);
            app.Execute("click addWorkoutButton");
            // Waits for the upload dialog by default. A refused file waits for the flash message
            // instead.
            return app.WaitFor(awaited);
        }

        /// <summary>
        /// Returns the last own workout the store lists with the given importedfrom name, or null
        /// when there is none.
        /// </summary>
        JsonObject OwnWorkout(string importedFrom) => app.Server.Store.OwnWorkouts(Rider).LastOrDefault(w => (string)w["importedfrom"] == importedFrom);

        [Fact]
        public void TheWorkoutsScreenShowsTheCategoriesTheRecommendedStripWithTheWorkoutsOfTheDayAndEachCategorysWorkouts()
        {
            string screen = OpenWorkouts();

            Assert.Contains("recommendedWorkoutsScrollView/Viewport/Content/WorkoutCardBig/foreground/titleLabel: Text \"Threshold Builder\"", screen);
            Assert.DoesNotContain("Brick Run", screen); // a workout of the day of an unsupported kind
            Assert.Contains("categoriesTabBarView/Viewport/Content/Tab 2/UILabel: Text \"FTP TESTS\"", screen);
            Assert.Contains("categoriesTabBarView/Viewport/Content/Tab 3/UILabel: Text \"ENDURANCE\"", screen);

            app.Execute("click FTP TESTS");
            // Waiting for the 24-minute card confirms the FTP TESTS grid is shown before it is
            // read.
            string ftpTests = Grid(app.WaitFor("durationValueLabel: Text \"00:24:00\""));
            Assert.Contains("durationValueLabel: Text \"00:30:00\"", ftpTests);
            Assert.Contains("durationValueLabel: Text \"00:40:00\"", ftpTests);

            app.Execute("click ENDURANCE");
            string endurance = Grid(app.WaitFor("WorkoutCardSmall/foreground/titleLabel: Text \"Tempo Blocks\""));
            Assert.Contains("titleLabel: Text \"Endurance Base 45\"", endurance);
            // VO2max 5x3 is listed under THRESHOLD, so its absence here shows the grid is filtered
            // to ENDURANCE.
            Assert.DoesNotContain("VO2max 5x3", endurance);
        }

        [Fact]
        public void AWorkoutsDetailShowsItsProfileTssEffortsSimilarWorkoutsAndRouteWhichTheSelectRouteScreenChanges()
        {
            OpenWorkouts();
            app.Execute("click THRESHOLD");
            app.WaitFor("WorkoutCardSmall/foreground/titleLabel: Text \"VO2max 5x3\"");
            app.Execute("click Sweet Spot 3x10");
            string detail = app.WaitFor("routeInfoView/routeLengthLabel/UILabel: Text \"13.06\""); // the route's detail from the server

            Assert.Contains("WorkoutDetailScreen/contentScrollView/Viewport/Content/titleLabel: Text \"Sweet Spot 3x10\"", detail);
            Assert.Contains("workoutProfileView/workoutChart/axisY/UILabel: Text \"90 % FTP\"", detail);
            Assert.Contains("WorkoutDetailLabelView/content: Text \"00:55:00\"", detail);
            Assert.Contains("WorkoutDetailLabelView/content: Text \"58 \"", detail); // TSS at the rider's FTP
            Assert.Contains("routeInfoView/routeNameLabel: Text \"Provance - Francie\"", detail);
            Assert.Contains("effortHistoryLabel: Text \"EFFORT HISTORY\"", detail);
            Assert.Contains("WorkoutEffortView/ifValueLabel: Text \"0.81\"", detail);
            Assert.Contains("WorkoutDetailScreen/contentScrollView/Viewport/Content/WorkoutCardSmall/foreground/titleLabel: Text \"VO2max 5x3\"", detail);

            app.Execute("click Change route");
            app.WaitFor("RouteView/nameLabel: Text \"Passo Giau AR\"");
            app.Execute("click Passo Giau AR");
            string changed = app.WaitFor("routeInfoView/routeNameLabel: Text \"Passo Giau AR\"");
            // Picking a route closes the route selection screen and returns to the detail with the
            // new route.
            Assert.DoesNotContain("SelectRouteScreen", changed);
        }

        // The manager's favourite operation (no screen of this version calls it), run on the player's main thread to its end.
        bool Favourite(Func<WorkoutManager, System.Threading.Tasks.Task<bool>> operation) => app.OnPlayer(p =>
        {
            // The manager's task runs on the player's main thread. The loop advances the player
            // 0.1 s at a time, for up to 10 s, so the task can complete before Result is read.
            var task = operation(IoC.Get<WorkoutManager>());
            for (float waited = 0f; !task.IsCompleted && waited < 10f; waited += 0.1f) p.Run(0.1f);
            return task.Result;
        });

        [Fact]
        public void AFavouriteWorkoutIsKeptByTheServerAndShownAfterARestart()
        {
            // Workout 504 is the one listed as VO2max 5x3 among the favourites.
            bool added = Favourite(m => m.AddToFavourites(504));
            try
            {
                Assert.True(added);
                // A second player run with a new data folder starts with nothing kept on the
                // device, so any favourite it lists must come from the server. Its script logs in,
                // picks cycling and road bike, opens FAVOURITES, dumps the screen and quits.
                string screen = app.RunPlayer(Path.Combine(app.DataRoot, "restart-" + Guid.NewGuid().ToString("N")),
                    "type Email rider@sydenor.test\ntype Password Rider123!\nclick LOG IN\nwait 2\nclick Cycling\nwait 1\nclick Road bike\nwait 1\n"
                    + "click WorkoutButton\nwait 2\nclick FAVOURITES\nwait 1\nscreen\nquit\n");
                Assert.Contains("SelectWorkoutScreen/contentScrollView/Viewport/Content/WorkoutCardSmall/foreground/titleLabel: Text \"VO2max 5x3\"", screen);
            }
            finally
            {
                // Removing the favourite in finally restores the shared rider's favourites even
                // when an assert fails.
                Favourite(m => m.RemoveFromFavourites(504));
            }
        }

        [Fact]
        public void ImportedMrcAndErgFilesBecomeOwnWorkoutsWithTheFilesSegments()
        {
            OpenWorkouts();
            // The .mrc values are percentages of FTP and the .erg values are watts. Each
            // equal-value pair marks the start and end minute of a segment.
            string mrc = WriteFile("pyramid.mrc", Course("pyramid.mrc", "PERCENT", (0, 50), (5, 50), (5, 100), (8, 100), (8, 60), (12, 60)));
            string erg = WriteFile("overunders.erg", Course("overunders.erg", "WATTS", (0, 120), (10, 120), (10, 230), (14, 230), (14, 130), (20, 130)));

            // The file's unit decides the saved interval type: FTP for the percent file and Power
            // for the watts file.
            foreach (var (path, type) in new[] { (mrc, "FTP"), (erg, "Power") })
            {
                string name = Path.GetFileNameWithoutExtension(path);
                string dialog = Import(path);
                // The dialog fills in the title with the file name without its extension.
                Assert.Contains($"UploadWorkoutDialog/workoutTitleInput: InputField \"{name}\"", dialog);
                app.Execute("click Upload");
                Assert.Contains($"WorkoutDetailScreen/contentScrollView/Viewport/Content/titleLabel: Text \"{name}\"", app.WaitFor("WorkoutDetailScreen"));
                var workout = OwnWorkout(Path.GetFileName(path));
                Assert.Equal(type, (string)workout["intervaltypeid"]);
                // Imported workouts are saved in category 2 only.
                Assert.Equal(new[] { 2 }, workout["categories"].AsArray().Select(c => (int)c));
                app.Execute("click backButton");
            }
            var segments = OwnWorkout("overunders.erg")["segments"].AsArray().Select(s => ((double)s["duration"], (double)s["value"]));
            // Durations are stored in seconds. For example, minutes 0 to 10 at 120 W give 600 s,
            // 10 to 14 at 230 W give 240 s, and 14 to 20 at 130 W give 360 s.
            Assert.Equal(new[] { (600.0, 120.0), (240.0, 230.0), (360.0, 130.0) }, segments);
        }

        [Fact]
        public void TheUploadDialogRenamesAndDescribesTheImportedWorkoutAndItsCancelDeletesIt()
        {
            OpenWorkouts();
            Import(WriteFile("tempo.mrc", Course("tempo.mrc", "PERCENT", (0, 60), (20, 80))));
            app.Execute("type workoutTitleInput Tempo for Tuesday");
            app.Execute("type workoutDescriptionInput Twenty minutes at tempo");
            app.Execute("click Upload");
            app.WaitFor("WorkoutDetailScreen");
            app.Execute("click backButton");
            app.Execute("click MY WORKOUTS");

            // The new title from the dialog is what the card under MY WORKOUTS shows.
            Assert.Contains("WorkoutCardSmall/foreground/titleLabel: Text \"Tempo for Tuesday\"", app.WaitFor("Text \"Tempo for Tuesday\""));
            var edited = OwnWorkout("tempo.mrc");
            Assert.Equal("Twenty minutes at tempo", (string)edited["description"]);

            Import(WriteFile("discarded.erg", Course("discarded.erg", "WATTS", (0, 100), (30, 100))));
            // The workout already exists on the server while the dialog is open, which is why
            // Cancel has something to delete.
            Assert.NotNull(OwnWorkout("discarded.erg"));
            app.Execute("click Cancel");
            // Polls up to 20 times at 0.2 s intervals, giving the deletion about 4 s to reach the
            // server.
            for (int i = 0; i < 20 && OwnWorkout("discarded.erg") != null; i++) app.Execute("wait 0.2");
            Assert.Null(OwnWorkout("discarded.erg"));
            Assert.DoesNotContain("UploadWorkoutDialog", app.Screen());
        }

        [Fact]
        public void AFileThatIsNotAWorkoutIsRefusedWithTheImportFailedMessage()
        {
            OpenWorkouts();
            int before = app.Server.Store.OwnWorkouts(Rider).Count;

            // Plain text that is not a course file. No upload dialog opens, so the wait targets
            // the flash message.
            string screen = Import(WriteFile("notes.erg", "Shopping list: bread, milk\n"), "WorkoutFlashMessage/label");

            Assert.Contains("WorkoutFlashMessage/label: Text \"The workout could not be imported.\"", screen);
            Assert.DoesNotContain("UploadWorkoutDialog", screen);
            Assert.Equal(before, app.Server.Store.OwnWorkouts(Rider).Count);
        }

        [Fact]
        public void AFileOverTenMegabytesIsNotImported()
        {
            OpenWorkouts();
            int before = app.Server.Store.OwnWorkouts(Rider).Count;
            string path = WriteFile("huge.erg", Course("huge.erg", "WATTS", (0, 100), (30, 100)));
            // Pads the file to one byte over 10 MB: 10 × 1024 × 1024 + 1 = 10485761 bytes, with
            // zero bytes after the course text.
            using (var file = new FileStream(path, FileMode.Open)) file.SetLength(10 * 1024 * 1024 + 1);

            app.Execute("file " + path);
            app.Execute("click addWorkoutButton");
            // No screen change is expected, so a fixed 2 s wait is followed by a dump, and the
            // output of both is searched.
            string screen = app.Execute("wait 2") + app.Screen();

            Assert.DoesNotContain("UploadWorkoutDialog", screen);
            Assert.Equal(before, app.Server.Store.OwnWorkouts(Rider).Count);
        }

        [Fact]
        public void OpeningAWorkoutOfTheDayImportsItAndOpensItsDetail()
        {
            OpenWorkouts();
            app.Execute("click Threshold Builder");

            string detail = app.WaitFor("WorkoutDetailScreen/contentScrollView/Viewport/Content/titleLabel: Text \"Threshold Builder\"");
            Assert.Contains("WorkoutDetailLabelView/content: Text \"00:35:00\"", detail);
            var imported = app.Server.Store.OwnWorkouts(Rider).Single(w => (string)w["name"] == "Threshold Builder");
            // Opening a workout of the day saves it as an own workout carrying its TrainingPeaks
            // id, 7001.
            Assert.Equal(7001, (int)imported["tpwodid"]);
        }

        [Fact]
        public void WithTheTrainingPeaksAccountNotAuthorisedTheTrainingPeaksCategoryAsksToCheckTheConnection()
        {
            // Marks the rider's TrainingPeaks link as not authorised for this test. The finally
            // block reconnects it so other tests on the shared account see it connected.
            app.Server.Store.SetTrainingPeaksConnected(Rider, false);
            try
            {
                string screen = OpenWorkouts();
                Assert.DoesNotContain("Threshold Builder", screen);

                app.Execute("click TRAININGPEAKS");

                string flash = app.WaitFor("WorkoutFlashMessage/label");
                Assert.Contains("WorkoutFlashMessage/label: Text \"Check the connection of your TrainingPeaks account.\"", flash);
                Assert.Contains("WorkoutCardSmall/foreground/titleLabel: Text \"Recovery Spin\"", flash);
            }
            finally
            {
                app.Server.Store.SetTrainingPeaksConnected(Rider, true);
            }
        }
    }
}
