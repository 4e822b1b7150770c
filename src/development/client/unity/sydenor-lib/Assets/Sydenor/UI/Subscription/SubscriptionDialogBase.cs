/*
 * Builds a modal 430 by 256 subscription dialog with a title, a description, a green subscribe
 * button, a restore button and two link buttons separated by a small dot. Initialize creates the
 * views and wires each button to a settable Action property that is read at click time, so
 * handlers can be assigned or replaced later, and a null handler makes the click do nothing.
 * LayoutChildren places everything relative to the restore button, and SetSubscribeButtonText
 * requests a new layout so the main button is resized to fit its text.
 */
using PeldaRia.UI;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Subscription
{
    /// <summary>
    /// Basic subscription purchasing dialog class.
    /// 
    /// Allows to purchase subscription for mobile versions.
    /// </summary>
    public class SubscriptionDialogBase : BaseDialog
    {
        protected const int DialogHeight = 256;
        protected const int DialogWidth = 430;
        private const int TitleHeight = 56;
        /// <summary>
        /// Margin from the dialog edges, also used as the gap between the main button and the
        /// restore button.
        /// </summary>
        private const int Padding = 20;
        
        private UILabel titleLabel;
        private UILabel descriptionLabel;
        
        public UIButton TermsOfUseButton { get; private set; }
        public UIButton PrivacyPolicyButton { get; private set; }
        public UIButton RestorePurchaseButton { get; private set; }
        private UIView separatorView;
        public System.Action RestorePurchaseClickAction { get; set; }
        public System.Action TermsOfUseAction { get; set; }
        public System.Action PrivacyPolicyAction { get; set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            
            // main
            Modal = true;
            
            // title
            titleLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Text = I18n.Other.Get("subscriptionDialogTitle");
            titleLabel.Size = new Vector2(DialogWidth, TitleHeight);
            
            //description
            descriptionLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Color = Colors.White;
            descriptionLabel.Text = I18n.Other.Get("subscriptionDialogDescription");
            // Width is 430 - 2*20 - 40 = 350, so the description is narrower than the title.
            descriptionLabel.Size = new Vector2(DialogWidth - 2*Padding-40, TitleHeight);
            
            //separator
            this.separatorView = UIRect.Create<UIView>(transform, "separatorView");
            separatorView.Size = new Vector2(5, 5);
            separatorView.BackgroundColor = Colors.White;
            separatorView.SetCornerRadius(float.MaxValue);

            // main button
            MainButton = CreateMainButton(transform);
            MainButton.OnClick.AddListener(() => MainButtonClickAction?.Invoke());
            
            // restore purchase
            this.RestorePurchaseButton = ButtonFactory.CreateBlue(transform, 
                I18n.Other.Get("subscriptionDialogRestorePurchaseButton"),
                size: ButtonSize.Small,
                style: ButtonStyle.Plain);
            this.RestorePurchaseButton.name = "RestorePurchaseButton";
            this.RestorePurchaseButton.OnClick.AddListener(() => RestorePurchaseClickAction?.Invoke());
            this.RestorePurchaseButton.MinWidth = 120;
            this.RestorePurchaseButton.LeftInset = this.RestorePurchaseButton.RightInset = 15;
            this.RestorePurchaseButton.SetPreferredWidth();
            
            // links
            this.TermsOfUseButton = ButtonFactory.CreateTransparent(transform, 
                I18n.Other.Get("termsOfUseLabel"),
                size: ButtonSize.Small,
                style: ButtonStyle.Plain);
            this.TermsOfUseButton.name = "TermsOfUseButton";
            this.TermsOfUseButton.OnClick.AddListener(() => TermsOfUseAction?.Invoke());
            this.TermsOfUseButton.MinWidth = 60;
            this.TermsOfUseButton.LeftInset = this.TermsOfUseButton.RightInset = 6;
            this.TermsOfUseButton.SetPreferredWidth();

            this.PrivacyPolicyButton = ButtonFactory.CreateTransparent(transform, 
                I18n.Other.Get("privacyPolicyLabel"),
                size: ButtonSize.Small,
                style: ButtonStyle.Plain);
            this.PrivacyPolicyButton.name = "PrivacyPolicyButton";
            this.PrivacyPolicyButton.OnClick.AddListener(() => PrivacyPolicyAction?.Invoke());
            this.PrivacyPolicyButton.MinWidth = 60;
            this.PrivacyPolicyButton.LeftInset = this.PrivacyPolicyButton.RightInset = 6;
            this.PrivacyPolicyButton.SetPreferredWidth();
        }

        protected override Vector2 GetDialogSize()
        {
            return new Vector2(DialogWidth, DialogHeight);
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            // Created with empty text; the caller supplies the label later through
            // SetSubscribeButtonText.
            return ButtonFactory.CreateGreen(parent, string.Empty, size: ButtonSize.Plain, style: ButtonStyle.Plain);
        }

        public void SetSubscribeButtonText(string text)
        {
            this.MainButton.Text = text;
            // Changing the text does not move anything by itself; the flag requests another
            // LayoutChildren pass, where SetPreferredWidth resizes the button and it is centred
            // again.
            this.NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            // Uses the same anchoring as the title but is offset by TitleHeight (56), so the
            // description starts where the title's area ends.
            descriptionLabel.Layout(0.5f, 0, 0.5f, 0, 0, TitleHeight, 0, 0);
            

            // Placed first because the links and the main button are positioned from its final
            // frame.
            RestorePurchaseButton.Layout(1, 1, 1, 1, 0, 0, Padding, Padding);

            var linksCenterY = RestorePurchaseButton.CenterY;

            TermsOfUseButton.Left = Padding;
            TermsOfUseButton.CenterY = linksCenterY;

            // Leaves a 5-unit gap, and the separator dot is centred in it below. For example, a
            // Terms right edge of 100 gives a Privacy left edge of 105 and a dot centre of 102.5.
            PrivacyPolicyButton.Left = TermsOfUseButton.Right + 5;
            PrivacyPolicyButton.CenterY = linksCenterY;
            
            separatorView.CenterX = (TermsOfUseButton.Right + PrivacyPolicyButton.Left)/2;
            separatorView.CenterY = PrivacyPolicyButton.CenterY;
            
            // The width is recomputed on every layout so text set by SetSubscribeButtonText fits;
            // the button is then centred horizontally, 20 units above the restore button.
            MainButton.SetPreferredWidth();
            MainButton.Bottom = RestorePurchaseButton.Top - Padding;
            MainButton.CenterX = Width / 2;

        }
    }
}
