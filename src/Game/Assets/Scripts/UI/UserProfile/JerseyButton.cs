/*
 * A round button showing a jersey image with its name label; its circular background is
 * highlighted on hover and while marked active. Set supplies the image URL and name, and layout
 * runs again once the image loads. SetActiveJersey stores the flag that pointer exit uses to
 * decide which colour to restore.
 */
using Sydenor.UI.Common;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.UserProfile
{
    public class JerseyButton : UIButton, IPointerEnterHandler, IPointerExitHandler
    {
        private const float ButtonDiameter = 100;
        private const int BorderWidth = 2;

        private UILabel jerseyNameLabel;
        private UICachedImageView jerseyImage;
        private bool activeJersey;
        public readonly Color ActiveJerseyHighlight = Colors.DarkGray;

        public UIView BackgroundView { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            AddComponent<MouseOverPointer>();

            BackgroundColor = Colors.Clear;

            jerseyNameLabel = Sydenor.UI.Factories.LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            jerseyNameLabel.Size = new Vector2(100+30, 40);

            BackgroundView = UIView.Create<UIView>(transform);

            // The circle is inset by the border on every side. 100 − 2×2 gives a 96-wide view at
            // offset (2, 2), and a corner radius of half its width, 48, makes it round.
            BackgroundView.Size = Vector2.one * ButtonDiameter - Vector2.one * BorderWidth * 2;
            BackgroundView.Position = Vector2.one * BorderWidth;
            BackgroundView.BackgroundColor = Colors.Clear;
            BackgroundView.CornerRadius = Vector4.one * (BackgroundView.Size.x * 0.5f);
            BackgroundView.MaskChildren = false;
            BackgroundView.AddComponent<MouseOverPointer>();

            jerseyImage = UIView.Create<UICachedImageView>(BackgroundView.transform);
            // Layout reruns when the image finishes loading, so TrimSize and centring work on the
            // loaded image.
            jerseyImage.Loaded = LayoutChildren;
            jerseyImage.RaycastTarget = false;

            // The button's height is taken from the circle's bottom edge.
            Height = BackgroundView.Bottom;
        }

        public void Set(string jerseyImageUrl, string jerseyName)
        {
            jerseyImage.Url = jerseyImageUrl;
            jerseyNameLabel.Text = jerseyName;
            // Marks layout as needed instead of laying out now, so it happens in the next layout
            // pass.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            jerseyImage.TrimSize(ButtonDiameter, ButtonDiameter);
            jerseyImage.Center = BackgroundView.Size / 2;
            jerseyNameLabel.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 0);
        }

        public void SetActiveJersey(bool active = true)
        {
            // Stored so OnPointerExit returns to the active highlight instead of clearing it.
            activeJersey = active;
            BackgroundView.BackgroundColor = active ? ActiveJerseyHighlight : Colors.Clear;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            BackgroundView.BackgroundColor = ActiveJerseyHighlight;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            BackgroundView.BackgroundColor = (activeJersey ? ActiveJerseyHighlight : Colors.Clear);
        }

    }
}
