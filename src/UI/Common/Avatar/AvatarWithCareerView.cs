/*
 * Adds a career-level badge to the avatar. The badge is hidden until ShowCareerLevel is set, and
 * its image stays transparent until the logo has loaded, then turns white. Layout sizes and places
 * the badge as fixed fractions of the avatar width so that it overlaps the avatar's edge.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Common.Avatar
{
    public class AvatarWithCareerView : AvatarView
    {
        private UICachedImageView careerLogo;

        public bool ShowCareerLevel
        {
            get { return !careerLogo.Hidden; }

            set { careerLogo.Hidden = !value; }
        }
        
        public string CareerLogoUrl
        {
            get { return careerLogo.Url; }

            set { SetCareerLogo(value); }
        }

        protected override void Initialize()
        {
            base.Initialize();

            careerLogo = UIRect.Create<UICachedImageView>(transform, "careerLogo");
            careerLogo.Hidden = true;
            careerLogo.BackgroundColor = Colors.Clear;
            // Shows the logo only once its download finishes, so a half-loaded or stale image
            // never appears.
            careerLogo.Loaded = () => careerLogo.Image.Color = Colors.White;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            careerLogo.Width = Width * 0.5f;
            // Both sides use Width, so the badge is always square.
            careerLogo.Height = Width * 0.5f;
            
            // For a 92 × 92 avatar: badge 46, Top = 92 − 46 + 21.16 = 67.16, Left = 67.16 − 17.48
            // = 49.68.
            careerLogo.Top = Height - careerLogo.Height + Width * 0.23f;
            careerLogo.Left = careerLogo.Top - Width * 0.19f;
        }

        private void SetCareerLogo(string url)
        {
            careerLogo.Url = url;
            // A logo that is already loaded shows right away; otherwise it stays clear until the
            // Loaded callback above sets it to white.
            careerLogo.Image.Color = careerLogo.IsLoaded ? Colors.White : Colors.Clear;
        }
    }
}
