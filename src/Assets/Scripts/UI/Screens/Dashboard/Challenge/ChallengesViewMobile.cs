/*
 * Lays the challenge cards out in a horizontal row whose size follows its content. Each new list
 * rebuilds the row in a coroutine that first clears the old cards.
 */
using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.Challenge;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengesViewMobile : ChallengesViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            // The layout group leaves each child at the fixed size set when the card is added,
            // with 40 between cards, and the size fitter grows this view to the row's preferred
            // size.
            var hlg = this.AddComponent<HorizontalLayoutGroup>();
            hlg.spacing = 40;
            hlg.childControlWidth = false;
            hlg.childControlHeight = false;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;
            var csf = this.AddComponent<ContentSizeFitter>();
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        public override void SetChallenges(IReadOnlyList<ChallengeData> challenges)
        {
            // The list is replaced over several frames, so until the coroutine ends the view shows
            // either the old list or a partial one.
            StartCoroutine(ClearAndAddChallenges(challenges));
        }

        private IEnumerator ClearAndAddChallenges(IReadOnlyList<ChallengeData> challenges)
        {
            // to avoid bugs when one frame we want to destroy some items and the next we add items
            while (this.transform.childCount > 0)
            {
                // Destroy takes effect later in the frame, so without the yield childCount would
                // not drop and the loop would never end. For example, three old cards take three
                // frames to clear.
                Destroy(transform.GetChild(0).gameObject);
                // have to wait for Layout Group to process the removal, so that layout works correctly
                yield return null;
            }

            for (int i = 0; i < challenges.Count; i++)
            {
                var challengeView = CreateAndSetChallengeView(challenges[i]);
                challengeView.Parent = this.transform;
                challengeView.Size = new Vector2(447, 257);
                challengeView.SetCornerRadius(16);
            }

            NeedsLayoutChildren = true;
            DataChanged?.Invoke();
        }
    }
}
