/*
 * Pauses and resumes the AR controller and the video player together. Either one may be null and
 * is then skipped. Both operations touch AR first and then the video.
 */
using Sydenor.UI.AR;
using Sydenor.UI.Video;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public class TrainingPlaybackHelper
    {
        private readonly RouteVideo video;
        private readonly TrainingARController arController;

        public TrainingPlaybackHelper(RouteVideo video, TrainingARController arController)
        {
            this.video = video;
            this.arController = arController;
        }

        public void Resume()
        {
            if(arController != null)
                arController.Resume();
            
            if(video != null)
                video.VideoPlayer.Resume();
        }

        public void Pause()
        {
            if(arController)
                arController.Pause();
            
            if(video != null)
                video.VideoPlayer.Pause();
        }
    }
}
