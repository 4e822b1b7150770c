/*
 * Desktop variant of the video manager screen; it supplies a TitleViewDesktop as the title.
 */
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Video
{
    public class VideoManagerScreenDesktop : VideoManagerScreenBase
    {
        public override TitleViewBase CreateTitle()
        {
            return UIView.Create<TitleViewDesktop>(transform);
        }
    }
}
