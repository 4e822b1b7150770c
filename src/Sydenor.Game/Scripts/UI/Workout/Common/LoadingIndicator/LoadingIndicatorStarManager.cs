/*
 * Moves two stars to random heights each time the animation loops, by attaching an event to its
 * clip that calls RandomizePosition.
 */
using UnityEngine;

namespace Sydenor.UI.Workout.Common.LoadingIndicator
{
    public class LoadingIndicatorStarManager : MonoBehaviour
    {
        public Animation Animation;
        public Transform Star1;
        public Transform Star2;

        private void Awake()
        {
            // Clips are shared assets, so this check avoids stacking events across instances.
            if (Animation.clip.events.Length == 0)
            {
                // Add function for this animation on each iteration
                var animationEvent = new AnimationEvent();
                animationEvent.functionName = "RandomizePosition";

                Animation.clip.AddEvent(animationEvent);
            }
        }

        public void RandomizePosition()
        {
            // Integer Random.Range excludes 126; x stays the same.
            Star1.localPosition = new Vector3(Star1.localPosition.x, Random.Range(-110, 126), 0);
            Star2.localPosition = new Vector3(Star2.localPosition.x, Random.Range(-110, 126), 0);
        }
    }
}
