/*
 * Polls the updater every frame and pushes its state to the update screen. The changelog is sent
 * once in Start and the download status every frame. Progress is sent at most once per 0.2
 * seconds, and only while a download of known size is running. The screen's button calls
 * UpdateAction to start the updater.
 */
using System;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Clocks;

namespace Sydenor.UI.Update
{
    public class UpdateScreenController : BaseScreenController
    {
        private Updater updater;

        private UpdateScreen screen;

        /// <summary>
        /// Records when progress was last pushed to the screen; it is used for the 0.2-second
        /// throttle.
        /// </summary>
        private TimeSpan updateProgressTimestamp;

        protected override void Awake()
        {
            base.Awake();
            updater = Caliburn.Micro.IoC.Get<Updater>();
            SetCrashHandlerScreenName("update");
            screen = this.GetScreen<UpdateScreen>();
        }
        
        protected override void Start()
        {
            base.Start();
            screen.SetChangelog(updater.UpdateInfo.Description);
        }

        private void Update()
        {
            screen.ShowStatus(updater.InstallerDownloadStatus);
            
            if (updater.InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress &&
                updater.InstallerFullFileSize > 0 &&
                Clock.SecondsSince(updateProgressTimestamp) > 0.2)
            {
                screen.UpdateProgress(updater.InstallerDownloadedSize, updater.InstallerFullFileSize);
                updateProgressTimestamp = Clock.Now;
            }
        }

        public void UpdateAction()
        {
            updater.Update();
        }
    }
}
