/*
 * Makes each star of a RatingView clickable. A click reports the chosen rating through
 * RatingChangedAction and then fills the stars up to it.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Common
{
    public class InteractiveRatingView: RatingView
    {
        public Action<int> RatingChangedAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            for (var i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);
                var button = icon.AddComponent<Button>();
                icon.AddComponent<MouseOverPointer>();

                button.onClick.AddListener(() => {
                    // The star's sibling index plus one is the rating, so clicking the third star
                    // reports 3 and fills three stars.
                    RatingChangedAction?.Invoke(GetIndex(icon.transform) + 1);
                    SetRating(GetIndex(icon.transform) + 1);
                });
            }
        }

        private int GetIndex(Transform t)
        {
            for (var i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) == t)
                    return i;
            }
            return -1;
        }
    }
}
