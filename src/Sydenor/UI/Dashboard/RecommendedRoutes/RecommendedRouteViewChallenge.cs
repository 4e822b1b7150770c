/*
 * A recommended-route card for challenge recommendations that adds a square 80 x 80 challenge logo
 * to the base card. SetChallengeImageUrl hides the logo for a null or empty URL, and otherwise
 * shows it and loads the URL. LayoutChildren places the logo with the same Layout arguments the
 * career card uses, after the base layout has run.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public class RecommendedRouteViewChallenge : RecommendedRouteViewBase
    {
        private UICachedRawImageView challengeImage;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            // for now it is the same layout as for career
            this.challengeImage = UIRect.Create<UICachedRawImageView>(this.transform, "challengeImage");
            this.challengeImage.Size = new Vector2(80, 80);
        }

        public void SetChallengeImageUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                this.challengeImage.Active = false;
                return;
            }

            this.challengeImage.Active = true;
            this.challengeImage.Url = url;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            this.challengeImage.Layout(0,.5f, 0, .5f, 59, 0, 0, 0);
        }
    }
}
