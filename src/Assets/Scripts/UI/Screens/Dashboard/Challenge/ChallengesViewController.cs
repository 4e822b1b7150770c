/*
 * Feeds the ChallengesViewBase on the same object with challenge data. Start shows the list the
 * manager already holds, and each ChallengesRefreshedMessage replaces it. Register is called from
 * a card's button: it registers for the challenge and then asks for a fresh list, which reaches
 * the view through Handle.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Challenge;
using Sydenor.UI.Factories;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengesViewController : ViewController, IHandle<ChallengesRefreshedMessage>
    {
        private IChallengeManager challengeManager;
        private ChallengesViewBase view;

        protected override void Awake()
        {
            base.Awake();
            challengeManager = IoC.Get<IChallengeManager>();
            view = GetComponent<ChallengesViewBase>();
        }

        protected override void Start()
        {
            base.Start();
            SetChallenges();
        }

        /// <summary>
        /// This method is async void, so every failure of either await has to be caught here. A
        /// failed registration and a failed refresh both end in the same logged error and bottom
        /// flash message.
        /// </summary>
        public async void Register(int challengeId)
        {
            try
            {
                await challengeManager.Register(challengeId);
                // refreshed challenges come back with ChallengesRefreshedMessage
                await challengeManager.GetFreshChallengesAsync();
            }
            catch (Exception ex)
            {
                log.Error(ex, $"Registration to challenge {challengeId} failed");
                FlashMessageFactory.CreateError(I18n.Dashboard.Get("challengesRegistrationFailedErrorMessage"),
                    FlashMessageLocation.Bottom, 6f).Show();
            }
        }

        private void SetChallenges()
        {
            var challenges = challengeManager.GetChallenges();
            // When there is no list yet the view is left as it is; a later refresh message fills
            // it through Handle.
            if (challenges == null)
            {
                return;
            }
            view.SetChallenges(challenges);
        }

        public void Handle(ChallengesRefreshedMessage message)
        {
            // A refresh message that arrives after this component is destroyed is dropped.
            if (IsDestroyed)
            {
                return;
            }
            view.SetChallenges(message.Challenges);
        }
    }
}
