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

        string RunPlayer(string dataDir, string commands)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(Player.Player).Assembly.Location}\" --server {app.Server.Url} --data \"{dataDir}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using var process = Process.Start(start);
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            process.StandardInput.Write(commands);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        [Fact]
        public void TheRememberedUserIsLoggedInWithoutAPasswordAfterARestart()
        {
            string dataDir = Path.Combine(app.DataRoot, "restart-" + Guid.NewGuid().ToString("N"));

            RunPlayer(dataDir, "type Email rider@sydenor.test\ntype Password Rider123!\nclick LOG IN\nwait 3\nquit\n");
            string screen = RunPlayer(dataDir, "wait 2\nscreen\nquit\n");

            Assert.Contains("SportProfileSelectionScreen", screen);
            Assert.DoesNotContain("LoginScreenDesktop", screen);
        }
    }
}
