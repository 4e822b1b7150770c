/*
 * Draws a vertical 40 by 320 gauge of current effort relative to target. A thin coloured line
 * marks mid-height, and a translucent fill sits below it. A label moves up or down with the ratio
 * of actual to target. EffortViewController, added in Awake, feeds the gauge through UpdateEffort
 * and SetCurrentIntervalColor. The view starts invisible and fades in the first time a colour is
 * set.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class EffortView : UIRect
    {
        /// <summary>
        /// Ratio range the label can move across. A ratio of 1.2 is at the top edge, 1.0 at
        /// mid-height and 0.8 at the bottom.
        /// </summary>
        public const float EffortMax = 1.2f;
        public const float EffortMin = 0.8f;

        private const float ViewWidth = 40;
        private const float ViewHeight = 320;

        #region Fields
        UIImage background;
        UIImage foregroundTop;
        UIImage foregroundBottom;
        EffortViewLabel effortLabel;
        #endregion

        #region Properties
        public EffortViewController Controller { get; private set; }
        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();

            Controller = this.AddComponent<EffortViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            background = Create<UIImage>(transform);
            background.Size = new Vector2(ViewWidth, ViewHeight);
            background.Color = Colors.Workouts.White;
            background.name = "background";

            foregroundTop = Create<UIImage>(background.transform);
            foregroundTop.Size = new Vector2(ViewWidth, 2);
            foregroundTop.name = "foregroundTop";

            foregroundBottom = Create<UIImage>(background.transform);
            foregroundBottom.Size = new Vector2(ViewWidth, ViewHeight / 2);
            foregroundBottom.name = "foregroundBottom";

            effortLabel = Create<EffortViewLabel>(transform);
            effortLabel.Position = new Vector2(22, 0);
            effortLabel.name = "effortLabel";

            Size = background.Size;
            // Starts hidden, and SetCurrentIntervalColor fades it in. UpdateEffort(1, 1) starts
            // the label at mid-height.
            Alpha = 0;
            UpdateEffort(1, 1);
        }
        #endregion

        #region Methods
        public void SetCurrentIntervalColor(Color color)
        {
            var colorBackground = color;
            // The fill below the line uses the interval colour at 0.24 alpha, while the line
            // itself stays opaque.
            colorBackground.a = 0.24f;


            foregroundTop.Color = color;
            foregroundBottom.Color = colorBackground;
            if (Alpha == 0)
            {
                SetAlphaAnimated(1, 0.5f);
            }
        }

        /// <summary>
        /// The label text shows the unclamped ratio, but its position uses the clamped one.
        /// factorRange is (0.2 + 0.2) / 2 = 0.2, so top = 160 - (f - 1) / 0.2 * 160. For example,
        /// target 200 and actual 220 give f 1.1 and top 80. A ratio of 1.3 clamps to 1.2 and gives
        /// top 0, and 0.8 gives 320. The label animates there over 1.5 s.
        /// </summary>
        public void UpdateEffort(float target, float actual)
        {
            //Factor limit
            var f = actual / target;
            effortLabel.SetEffort(f);
            effortLabel.TrimSize();

            f = Mathf.Clamp(f, EffortMin, EffortMax);

            var factorRange = ((EffortMax - 1) + (1 - EffortMin)) / 2;

            var top = ViewHeight / 2 - (f - 1) / factorRange * ViewHeight / 2;
            var position = effortLabel.Position;
            effortLabel.SetPositionAnimated(new Vector2(position.x, top), 1.5f, Mathf.Lerp);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The line sits at mid-height, 160, and the half-height fill starts directly beneath
            // it, covering the lower half.
            foregroundTop.Top = ViewHeight / 2;
            foregroundBottom.Top = foregroundTop.Bottom;
        }
        #endregion
    }
}
