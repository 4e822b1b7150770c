/*
 * Base for the platform challenge lists. Awake attaches a ChallengesViewController to the same
 * object, and that controller pushes lists into SetChallenges. CreateAndSetChallengeView builds
 * one unparented card per challenge and wires the card's register button to that controller.
 * Subclasses only decide where the cards go.
 */
using System.Collections.Generic;
using Sydenor.Backend.Challenge;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Challenge
{
    public abstract class ChallengesViewBase : UIView
    {
        // communicate width changes back
        public System.Action DataChanged;

        public abstract void SetChallenges(IReadOnlyList<ChallengeData> challenges);

        private ChallengesViewController Controller { get; set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<ChallengesViewController>();
        }

        protected ChallengeView CreateAndSetChallengeView(ChallengeData challenge)
        {
            var challengeView = UIRect.Create<ChallengeView>(null);
            challengeView.UpdateView(challenge);
            challengeView.RegisterButtonClicked = Controller.Register;
            return challengeView;
        }
    }
}
