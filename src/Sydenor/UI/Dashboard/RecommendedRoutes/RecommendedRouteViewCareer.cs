/*
 * A recommended-route card for career recommendations that adds an 80 x 54 career logo to the base
 * card. SetCareerImageUrl hides the logo when given a null or empty URL, and otherwise shows it
 * and loads the URL. LayoutChildren places the logo after the base layout has run.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public class RecommendedRouteViewCareer : RecommendedRouteViewBase
    {

        private UICachedRawImageView careerImage;

        protected override void Initialize()
        {
            base.Initialize();

            this.careerImage = UIRect.Create<UICachedRawImageView>(this.transform, "careerImage");
            this.careerImage.Size = new Vector2(80,54);
        }
        
        public void SetCareerImageUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                this.careerImage.Active = false;
                return;
            }

            this.careerImage.Active = true;
            this.careerImage.Url = url;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            this.careerImage.Layout(0,.5f, 0, .5f, 59, 0, 0, 0);
        }
    }
}
