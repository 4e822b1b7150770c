/*
 * Runs a two-card carousel of interval progress bars: the current interval at full size and the
 * next one at 75% scale to its right. PrepareIntervals must be called first to store the workout,
 * weight and FTP and to fill both cards. UpdateAnimator is then called with the workout time and
 * advances the current card. When the time falls in a different interval, the cards swap roles:
 * the old current card slides left and fades out, and RevealSegment then reuses it as the next
 * card. For FTP and PowerWeight workouts an extra label shows the current target converted to
 * watts.
 */
using PeldaRia.Extensions;
using PeldaRia.UI;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
    public class WorkoutIntervalProgressViewAnimator : UIRect
    {
        /// <summary>
        /// Centres the 320-wide current card: x = -160.
        /// </summary>
        private static readonly Vector2 MainIntervalPostion = new Vector2(-WorkoutIntervalProgressBarView.DefaultSize.x * 0.5f, 0);
        private static readonly Vector2 MainIntervalPostionDisappear = new Vector2(-530, 0);
        /// <summary>
        /// Places the next card 24 to the right of the current one, at x = -160 + 320 + 24 = 184,
        /// and 5.75 off the baseline.
        /// </summary>
        private static readonly Vector2 NextIntervalPostion = new Vector2(MainIntervalPostion.x + WorkoutIntervalProgressBarView.DefaultSize.x + ViewsSpace, 5.75f);
        private const float ViewsSpace = 24;

        /// <summary>
        /// Latest intensity modifier, applied to every card prepared afterwards so new cards match
        /// the displayed target.
        /// </summary>
        private float currentModifficatorValueCached = 1.0f;

        private WorkoutData workoutData;

        private WorkoutIntervalProgressBarView currentView;
        private WorkoutIntervalProgressBarView nextView;
        /// <summary>
        /// Card sliding out after a swap; RevealSegment turns it into the next card.
        /// </summary>
        private WorkoutIntervalProgressBarView dissappearingView;

        private WorkoutIntervalData currentInterval;
        private WorkoutIntervalData nextInterval;

        UILabel targetValueLabel;

        private double userWeight;
        private double userFtp;

        protected override void Initialize()
        {
            base.Initialize();

            currentView = Create<WorkoutIntervalProgressBarView>(transform, "View Alfa");
            nextView = Create<WorkoutIntervalProgressBarView>(transform, "View Beta");

            targetValueLabel = LabelFactory.Create(transform, 28, Fonts.Workouts.FiraSansCondensed700);
            targetValueLabel.FontStyle = FontStyle.Bold;
            targetValueLabel.Color = Colors.Workouts.White;
            targetValueLabel.name = "targetValueLabel";

            var shadow = targetValueLabel.AddComponent<Shadow>();
            shadow.effectColor = Colors.Workouts.Black48;
            shadow.effectDistance = new Vector2(-1, -2);

            Active = false;
        }
        
        public void PrepareIntervals(double WorkoutTime, WorkoutData WorkoutData, double userWeight, double userFtp)
        {
            Active = true;

            this.userWeight = userWeight;
            this.userFtp = userFtp;
            workoutData = WorkoutData;

            currentInterval = workoutData.GetInterval(WorkoutTime);
            // The next interval is looked up at the time the current one ends; null means the
            // current interval is the last.
            nextInterval = workoutData.GetInterval(WorkoutTime + currentInterval.Duration);

            // Formatters must be assigned before PrepareSegment, because PrepareSegment formats
            // the target through UpdateValueChange.
            PrepareWorkoutUnits();
            // next interval

            if (nextInterval == null)
            {
                nextView.Hidden = true;
            }
            else
            {
                nextView.PrepareSegment(nextInterval, workoutData, currentModifficatorValueCached, WorkoutTime);

                // A zero position is treated as never placed, so a card that has already been
                // positioned keeps its place on repeated calls.
                if(nextView.Position == Vector2.zero)
                {
                    nextView.Position = NextIntervalPostion;
                }

                nextView.SetScaleXY(0.75f);
                nextView.PrepareTimer();
                // The next card shows its values at 80% alpha, hides its captions and keeps the
                // bar fully opaque.
                nextView.SetTransparent(.8f, 0, 1);
            }

            // current interval
            PrepareCurrentSegment(WorkoutTime);

            if (workoutData.Type != WorkoutType.FTP && workoutData.Type != WorkoutType.PowerWeight)
            {
                targetValueLabel.Hidden = true;
            }
        }

        public void PrepareCurrentSegment(double WorkoutTime)
        {
            currentView.PrepareSegment(currentInterval, workoutData, currentModifficatorValueCached, WorkoutTime);
            if (currentView.Position == Vector2.zero)
            {
                currentView.Position = MainIntervalPostion;
            }

            UpdateTargetValueLabel();
        }

        /// <summary>
        /// Converts the modified target to watts using the stored weight and FTP, wraps it in
        /// parentheses using the Power formatter, and requests a relayout because the text width
        /// may change.
        /// </summary>
        void UpdateTargetValueLabel()
        {
            if (workoutData.Type == WorkoutType.FTP || workoutData.Type == WorkoutType.PowerWeight)
            {
                var ConvertedPower = WorkoutHelper.ConvertWorkoutUnitsToWatts(currentInterval.PrimaryValue * currentModifficatorValueCached,
                    workoutData.Type, userWeight, userFtp);

                targetValueLabel.Text = "(" + WorkoutHelper.GetUnitFormatter(WorkoutType.Power).Format(ConvertedPower, UnitFormat.Style1) + ")";
                NeedsLayoutChildren = true;
            }
        }

        void PrepareWorkoutUnits()
        {
            currentView.WorkoutTargetFormatter = WorkoutHelper.GetUnitFormatter(workoutData.Type);
            nextView.WorkoutTargetFormatter = currentView.WorkoutTargetFormatter;
        }

        void ChangeSegmentsAnimation()
        {
            currentView.SetScaleAnimated(Vector3.one);

            currentView.SetPositionAnimated(MainIntervalPostion);
            currentView.SetTransparentAnimated(1, 1, 1);

            dissappearingView.SetTransparentAnimated(0, 0, 0);
            // RevealSegment is handed to the slide, so the departing card is recycled as the next
            // view after it leaves.
            dissappearingView.SetPositionAnimated(MainIntervalPostionDisappear, 1, RevealSegment);
        }

        void RevealSegment()
        {
            // Between a swap and this call nextView is null, which UpdateCurrentMultiplicator and
            // UpdateAnimator check for.
            nextView = dissappearingView;

            if (nextInterval == null)
            {
                nextView.Hidden = true;
                return;
            }

            nextView.Position = NextIntervalPostion;
            nextView.SetScaleXY(.75f);
            nextView.SetTransparentAnimated(.8f, 0, 1);
            // A start time of 0 makes this card's stored end equal to its duration;
            // PrepareCurrentSegment resets it with the real time once the card becomes current.
            nextView.PrepareSegment(nextInterval, workoutData, currentModifficatorValueCached, 0);
            nextView.PrepareTimer();

            if (workoutData.Type == WorkoutType.FTP || workoutData.Type == WorkoutType.PowerWeight)
            {
                targetValueLabel.SetAlphaAnimated(1, .5f);
            }
        }

        public void UpdateCurrentMultiplicator(float newValue)
        {
            currentModifficatorValueCached = newValue;

            currentView.UpdateValueChange(newValue);
            
            // nextView is null while a swap animation is still running.
            if(nextView)
            {
                nextView.UpdateValueChange(newValue);
            }

            UpdateTargetValueLabel();
        }

        public void UpdateAnimator(double WorkoutTime)
        {
            if (currentInterval == null)
            {
                return;
            }

            // The current card hides itself once the time passes its end. Clearing currentInterval
            // here makes every later call return early.
            if (currentView.Hidden)
            {
                targetValueLabel.Hidden = true;
                currentInterval = null;
                return;
            }

            var interval = workoutData.GetInterval(WorkoutTime);
            if (currentInterval != interval)
            {
                // If the previous slide has not finished, the departing card is taken directly as
                // the card to promote.
                if (nextView == null)
                {
                    nextView = dissappearingView;
                }

                currentInterval = interval;

                // The next interval is chosen by its position in the list rather than by time.
                var index = workoutData.Intervals.IndexOf(currentInterval) + 1;
                nextInterval = workoutData.Intervals.Count > index ? workoutData.Intervals[index] : null;

                dissappearingView = currentView;
                currentView = nextView;


                nextView = null;

                PrepareCurrentSegment(WorkoutTime);
                ChangeSegmentsAnimation();

                if (workoutData.Type == WorkoutType.FTP || workoutData.Type == WorkoutType.PowerWeight)
                {
                    if (nextInterval == null)
                    {
                        // The alpha starts below zero, so the label stays invisible for part of
                        // its animation toward 1.
                        targetValueLabel.Alpha = -2;
                        targetValueLabel.SetAlphaAnimated(1, 1.5f);
                    }
                    else
                    {
                        // The label is hidden for now; RevealSegment fades it back in after the
                        // next card is placed.
                        targetValueLabel.Alpha = 0;
                    }
                }

            }

            // Runs on every call, against whichever card is current after any swap.
            currentView.UpdateData(WorkoutTime);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            targetValueLabel.TrimSize();
            targetValueLabel.Layout(0, 1, 1, 0, -190, 0, 0, -40);
        }
    }
}
