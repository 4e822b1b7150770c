/*
 * A tvOS training screen that differs from desktop only by using SimpleMagnetView.
 */
using Sydenor.UI.Training.Magnet;
using PeldaRia.UI;

namespace Sydenor.UI.Training
{
    public class TrainingScreenAppleTv : TrainingScreenDesktop
    {
        protected override MagnetViewBase CreateMagnetView() => UIRect.Create<SimpleMagnetView>(transform);
    }
}
