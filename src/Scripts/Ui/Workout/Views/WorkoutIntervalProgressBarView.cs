/*
 * Builds and drives one interval card: a gradient-coloured bar over a darker background, a bold
 * target value, a countdown and two captions. PrepareSegment colours the bar from the interval's
 * primary value relative to the workout type's maximum, records when the interval ends and empties
 * the fill. UpdateData then widens the fill and rewrites the countdown from the current time,
 * hiding the card once that time passes the end. UpdateData depends on the interval and end time
 * stored by PrepareSegment, so PrepareSegment must run first. Transparency is changed in pairs of
 * children through SetTransparent or its animated form.
 */
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.UI;
using Sydenor.Backend.Workout;
using PeldaRia.Utils.Formatters;
using Sydenor.UI.Factories;
using PeldaRia.Extensions;

namespace Sydenor.UI.Workout.Training
{
    public class WorkoutIntervalProgressBarView : UIRect
    {
        public static readonly Vector2 DefaultSize = new Vector2(320, 88);
        public static readonly Vector2 SliderSize = new Vector2(DefaultSize.x, 8);
        public static readonly Vector2 SliderSizeBackground = new Vector2(DefaultSize.x, 6);
        private const float BackgroundDarken = 0.76f;

        private static Vector2 defaultShadowEffect = new Vector2(-1, -1);

        public UnitFormatter WorkoutTargetFormatter;

        /// <summary>
        /// Shared by every card; it is created once, on the first Initialize, from a shader in
        /// Resources and tinted white at 40% alpha.
        /// </summary>
        private static Material LinearGradientMaterial;

        private WorkoutIntervalData interval;
        /// <summary>
        /// Absolute time at which the prepared interval ends, in the same units as the time passed
        /// to UpdateData; only PrepareSegment sets it.
        /// </summary>
        private double TimeIntervalEnd;

        private UIImage sliderFill;
        private UIImage background;
        private UILabel targetValue;
        private UILabel time;
        private UILabel powerLabel;
        private UILabel endsInLabel;

        /// <summary>
        /// Kept so PrepareSegment can recolour the background outline for each interval; the fill's
        /// outline is not stored.
        /// </summary>
        private Outline sliderBackgroundOutline;

        protected override void Initialize()
        {
            base.Initialize();

            if (LinearGradientMaterial == null)
            {
                LinearGradientMaterial = new Material(Resources.Load<Shader>("Shaders/UISpecial/LinearGradientGUI"));
                LinearGradientMaterial.color = new Color(1, 1, 1, 0.4f);
            }

            Size = DefaultSize;

            background = Create<UIImage>(transform, "Slider Background");
            background.Size = SliderSizeBackground;

            // The fill is parented to the background, so it is laid out inside the bar.
            sliderFill = Create<UIImage>(background.transform, "Slider Fill");
            sliderFill.Size = SliderSize;
            sliderFill.ImageComponent.material = LinearGradientMaterial;

            CreateOutline(sliderFill.gameObject, 2);
            sliderBackgroundOutline = CreateOutline(background.gameObject, 1);

            targetValue = LabelFactory.Create(transform, 28, Fonts.Workouts.FiraSansCondensed700);
            targetValue.FontStyle = FontStyle.Bold;
            targetValue.Color = Colors.Workouts.White;
            targetValue.name = "targetValue";

            CreateShadow(targetValue, new Vector2(-1, -2));

            time = LabelFactory.Create(transform, 28, Fonts.Workouts.FiraSansCondensed700);
            time.FontStyle = FontStyle.Bold;
            time.Color = Colors.Workouts.White;
            time.Alignment = TextAnchor.MiddleRight;
            time.name = "time";
            time.Size = new Vector2(100, 32);

            CreateShadow(time, new Vector2(-1, -2));

            powerLabel = LabelFactory.Create(transform, I18n.Workout.Get("power"), 16, Fonts.Workouts.FiraSansCondensed400);
            powerLabel.Color = Colors.Workouts.White;
            powerLabel.name = "powerLabel";
            powerLabel.Size = new Vector2(DefaultSize.x / 2, 16);
            powerLabel.Alignment = TextAnchor.MiddleLeft;
            powerLabel.TrimSize();

            CreateShadow(powerLabel, defaultShadowEffect);

            endsInLabel = LabelFactory.Create(transform, I18n.Workout.Get("intervalEndTime"), 16, Fonts.Workouts.FiraSansCondensed400);
            endsInLabel.Color = Colors.Workouts.White;
            endsInLabel.name = "endsInLabel";
            endsInLabel.Size = new Vector2(DefaultSize.x / 2, 16);
            endsInLabel.Alignment = TextAnchor.MiddleRight;

            endsInLabel.TrimSize();

            CreateShadow(endsInLabel, defaultShadowEffect);
        }

        void CreateShadow(UILabel label, Vector2 effect)
        {
            var shadow = label.AddComponent<Shadow>();
            shadow.effectColor = Colors.Workouts.Black48;
            shadow.effectDistance = effect;
        }

        /// <summary>
        /// Adds a white Outline offset by minus the thickness on both axes and returns it so the
        /// caller can recolour it later.
        /// </summary>
        Outline CreateOutline(GameObject gameObject, int thickness)
        {
            var outline = gameObject.AddComponent<Outline>();
            outline.effectColor = Colors.Workouts.White;
            outline.effectDistance = new Vector2(-thickness, -thickness);
            return outline;
        }

        public void PrepareSegment(WorkoutIntervalData interval, WorkoutData workout, float currentModifficatorValue, double startTime)
        {
            this.interval = interval;
            // Normalises the target against the type's maximum, e.g. 150 over a maximum of 300
            // gives 0.5, which picks the colour halfway along the power gradient.
            var value = interval.PrimaryValue / WorkoutHelper.GetMaximumIntervalValue(workout.Type);

            sliderFill.Color = PeldaRia.Utils.Drawing.Graphics2DUtils.GetLinearGradientColor(
                Colors.Workouts.PowerGradient, Colors.Workouts.PowerGradientLocations, value);

            // The three-argument Color has alpha 1, and multiplying by 0.76 scales all four
            // channels, so the background is a darker, slightly translucent copy of the fill.
            background.Color = new Color(sliderFill.Color.r, sliderFill.Color.g, sliderFill.Color.b) * BackgroundDarken;
            
            // Blends 44% of the fill colour with 56% white to get a pale outline.
            sliderBackgroundOutline.effectColor = sliderFill.Color * .44f + Colors.Workouts.White * .56f;

            // For example, a start of 600 and a duration of 120 give an end of 720.
            TimeIntervalEnd = startTime + interval.Duration;

            // Zero width, so the fill grows from empty as UpdateData runs.
            sliderFill.Size = new Vector2(0, SliderSize.y);
            UpdateValueChange(currentModifficatorValue);
        }

        public void UpdateValueChange(float currentModifficatorValue)
        {
            // Shows the primary value scaled by the current modifier, e.g. 200 times 1.1 gives 220
            // in the workout's own units.
            targetValue.Text = WorkoutTargetFormatter.Format((interval.PrimaryValue * currentModifficatorValue), UnitFormat.Style1);
            targetValue.TrimSize();
        }

        /// <summary>
        /// Replaces only the interval; the end time and colours stay as the last PrepareSegment
        /// left them.
        /// </summary>
        public void SetInterval(WorkoutIntervalData interval)
        {
            this.interval = interval;
        }

        public void PrepareTimer()
        {
            // Shows the whole interval duration before the countdown starts.
            SetTimerText(interval.Duration);
        }

        public void UpdateData(double time)
        {
            // Fraction of the interval still to run: with end 720, duration 120 and time 690, (720
            // - 690) / 120 = 0.25, giving a fill width of 320 × 0.75 = 240. Once the time passes
            // the end, the fraction is negative and the card hides itself instead of drawing.
            var percentTimeLeft = (TimeIntervalEnd - time) / interval.Duration;

            if (percentTimeLeft < 0)
            {
                Hidden = true;
                return;
            }

            sliderFill.Size = new Vector2((float)(SliderSize.x * (1 - percentTimeLeft)), SliderSize.y);

            // The remaining seconds are truncated to a whole number before formatting.
            SetTimerText((int)(TimeIntervalEnd - time));
        }

        void SetTimerText(float secondsLeft)
        {
            time.Text = TimeFormatter.Format(secondsLeft, TimeFormat.Style15);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            sliderFill.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);
            background.Layout(0, 0, 0, 0, 0, 24, 0, 0);
            // Labels are trimmed to their text before layout so they are anchored by their actual
            // size.
            targetValue.TrimSize();
            targetValue.Layout(0, 0, 0, 0, 0, 40, 0, 0);
            time.Layout(1, 0, 1, 0, 0, 40, 0, 0);
            powerLabel.TrimSize();
            powerLabel.Layout(0, 1, 0, 1, 0, 0, 0, 0);
            endsInLabel.TrimSize();
            endsInLabel.Layout(1, 1, 1, 1, 0, 0, 0, 0);
        }

        /// <summary>
        /// The three alphas apply to pairs: time with the target value, the two captions, and the
        /// fill with the background. Each pair changes only when its first member differs from the
        /// requested alpha.
        /// </summary>
        public void SetTransparentAnimated(float alpha, float labelAlpha, float sliderAlpha)
        {
            if (time.Alpha != alpha)
            {
                time.SetAlphaAnimated(alpha);
                targetValue.SetAlphaAnimated(alpha);
            }

            if (powerLabel.Alpha != labelAlpha)
            {
                powerLabel.SetAlphaAnimated(labelAlpha);
                endsInLabel.SetAlphaAnimated(labelAlpha);
            }

            if (sliderFill.Alpha != sliderAlpha)
            {
                sliderFill.SetAlphaAnimated(sliderAlpha);
                background.SetAlphaAnimated(sliderAlpha);
            }
        }

        /// <summary>
        /// Same pairing and checks as SetTransparentAnimated, but the alphas are applied at once.
        /// </summary>
        public void SetTransparent(float alpha, float labelAlpha, float sliderAlpha)
        {
            if (time.Alpha != alpha)
            {
                time.Alpha = alpha;
                targetValue.Alpha = alpha;
            }

            if (powerLabel.Alpha != labelAlpha)
            {
                powerLabel.Alpha = labelAlpha;
                endsInLabel.Alpha = labelAlpha;
            }

            if (sliderFill.Alpha != sliderAlpha)
            {
                sliderFill.Alpha = sliderAlpha;
                background.Alpha = sliderAlpha;
            }
        }
    }
}
