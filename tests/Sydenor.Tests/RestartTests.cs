using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Sydenor.Tests
{
    // "Remember me" across a quit and a new start: the player program itself, started twice on one data folder.
    [Collection("app")]
    public class RestartTests
    {
        readonly AppFixture app;

        public RestartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void TheRememberedUserIsLoggedInWithoutAPasswordAfterARestart()
        {
            // A fresh data folder for each run, so a login remembered by an earlier run cannot
            // make this test pass.
            string dataDir = Path.Combine(app.DataRoot, "restart-" + Guid.NewGuid().ToString("N"));

            app.RunPlayer(dataDir, "type Email rider@sydenor.test\ntype Password Rider123!\nclick LOG IN\nwait 3\nquit\n");
            // This second run types no credentials, so reaching the profile selection depends only
            // on what the first run left in dataDir.
            string screen = app.RunPlayer(dataDir, "wait 2\nscreen\nquit\n");

            Assert.Contains("SportProfileSelectionScreen", screen);
            Assert.DoesNotContain("LoginScreenDesktop", screen);
        }
    }
}
