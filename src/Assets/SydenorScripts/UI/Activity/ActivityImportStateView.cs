/*
 * Card that shows the upload state of an activity: a title, an info line, a round status icon with
 * a waiting indicator over it, a state label and one action button. Initialize builds and styles
 * the children, then calls Set with Importing so the card starts in the uploading look. Set
 * switches texts, icon and button for the given state and rewires the button's click handler to
 * either reupload or open the training diary. Sizes come from virtual properties and layout from
 * an overridable LayoutChildren, which the compact subclass overrides.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Sydenor.UI.Activity
{
    public class ActivityImportStateView : UIView
    {
        public const string IconSuccess = "Images/Icons/status-success";
        public const string IconError = "Images/Icons/status-error";

        protected UILabel titleLabel;
        protected UILabel infoTextLabel;
        protected UIView importStateImageBackground;
        protected UIImage importStateImage;
        protected UILabel stateLabel;
        private UIWaitingIndicatorView waitingIndicator;

        public UIButton ActionButton { get; private set; }

        /// <summary>
        /// Virtual so subclasses can change the card size; Initialize applies them once.
        /// </summary>
        protected virtual int ViewHeight => 186;
        protected virtual int ViewWidth => 447;

        protected override void Initialize()
        {
            base.Initialize();

            this.Size = new UnityEngine.Vector2(this.ViewWidth, this.ViewHeight);
            this.BackgroundColor = Colors.DarkGray;
            this.SetCornerRadius(16);

            this.titleLabel = Factories.LabelFactory.Create(this.transform, 25, Fonts.WorkSansBlack);
            this.titleLabel.name = "titleLabel";
            this.titleLabel.Color = Colors.White;
            this.titleLabel.Text = I18n.Other.Get("activityDetailUploadStatusTitleLabel");
            this.titleLabel.Size = new Vector2(263, 32);
            this.titleLabel.Alignment = TextAnchor.MiddleLeft;

            // Best-fit shrinking is enabled only when the localized title does not fit the
            // 263-wide label.
            if (this.titleLabel.GetTrimmedSize().x > 263)
            {
                this.titleLabel.ResizeTextForBestFit = true;
                this.titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            }

            this.infoTextLabel = Factories.LabelFactory.Create(this.transform, 16, Fonts.WorkSansBold);
            this.infoTextLabel.name = "infoTextLabel";
            this.infoTextLabel.Color = Colors.White50;
            this.infoTextLabel.Size = new Vector2(262, 21);
            this.infoTextLabel.Alignment = TextAnchor.MiddleLeft;

            this.ActionButton = Factories.ButtonFactory.CreateBlue(this.transform, string.Empty, null, Factories.ButtonSize.Plain);
            this.ActionButton.name = "ActionButton";
            // The button stays hidden until a state that needs it is set.
            this.ActionButton.Hidden = true;

            //state icon
            this.importStateImageBackground = PeldaRia.UI.UIRect.Create<UIView>(this.transform, "importStateImageBackground");
            this.importStateImageBackground.Size = new Vector2(44, 44);
            this.importStateImageBackground.BackgroundColor = Colors.White;
            this.importStateImageBackground.SetCornerRadius(22);

            this.importStateImage = PeldaRia.UI.UIRect.Create<UIImage>(this.importStateImageBackground.transform, "importStateImage");

            //state label
            this.stateLabel = Factories.LabelFactory.Create(this.transform, 19, Fonts.WorkSansBlack);
            this.stateLabel.name = "stateLabel";
            this.stateLabel.Color = Colors.White;
            this.stateLabel.Size = new Vector2(180, this.importStateImageBackground.Height);
            this.stateLabel.Alignment = TextAnchor.MiddleLeft;

            //reload indicator
            this.waitingIndicator = PeldaRia.UI.UIRect.Create<UIWaitingIndicatorView>(this.transform, "waitingIndicator");
            // The spinner is positioned over the icon circle, so the waiting state shows over the
            // icon.
            this.waitingIndicator.SetTarget(this.importStateImageBackground);

            // No callbacks are passed at start, so the button would do nothing; Importing keeps it
            // hidden anyway.
            this.Set(ActivityImportState.Importing, 0, null, null);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.titleLabel.Layout(0.0f, 0.0f, 0.0f, 0.0f, 168, 41, 0, 0);
            this.infoTextLabel.Layout(0.0f, 0.0f, 0.0f, 0.0f, 169, 76, 0, 0);
            this.importStateImageBackground.Layout(0.0f, 0.0f, 0.0f, 0.0f, 25, 122, 0, 0);
            this.importStateImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            this.stateLabel.Layout(0.0f, 0.0f, 0.0f, 0.0f, 84, 0, 0, 0);
            this.stateLabel.CenterY = this.importStateImageBackground.CenterY;
            this.ActionButton.Layout(1.0f, 0.0f, 1.0f, 0.0f, 0, 122, 25, 0);
        }

        public void Set(ActivityImportState importState, int activityId, Action<int> showTrainingDiaryAction, Action reuploadAction)
        {
            // Importing shows the spinner but does not change the icon sprite, so it keeps
            // whatever sprite an earlier state set. States other than these three change nothing
            // in the switch.
            switch (importState)
            {
                case ActivityImportState.Importing:
                    this.waitingIndicator.Show(null);
                    this.infoTextLabel.Text = I18n.Other.Get("activityDetailUploadingInfoLabel");
                    this.stateLabel.Text = I18n.Other.Get("activityDetailUploadingStateLabel");
                    this.ActionButton.Hidden = true;
                    break;
                case ActivityImportState.Error:
                    this.importStateImage.Sprite = Resources.Load<Sprite>(IconError);
                    this.importStateImage.Color = Colors.Orange;
                    this.waitingIndicator.Hide();
                    this.infoTextLabel.Text = I18n.Other.Get("activityDetailErrorInfoLabel");
                    this.stateLabel.Text = I18n.Other.Get("activityDetailErrorStateLabel");
                    this.ActionButton.Hidden = false;
                    this.ActionButton.Text = I18n.Other.Get("activityUploadAgain");
                    // Old listeners are removed first, so repeated Set calls do not stack handlers
                    // and a click runs only the latest callback.
                    this.ActionButton.OnClick.RemoveAllListeners();
                    this.ActionButton.OnClick.AddListener(() =>
                    {
                        reuploadAction?.Invoke();
                    });
                    this.ActionButton.SetPreferredWidth();
                    break;
                case ActivityImportState.Success:
                    this.importStateImage.Sprite = Resources.Load<Sprite>(IconSuccess);
                    this.importStateImage.Color = Colors.Green;
                    this.waitingIndicator.Hide();
                    this.infoTextLabel.Text = I18n.Other.Get("activityDetailSuccessInfoLabel");
                    this.stateLabel.Text = I18n.Other.Get("activityDetailSuccessStateLabel");

                    // When AppConfig.TvOsOrEditorTvOs is true, success shows no button at all.
                    if (AppConfig.TvOsOrEditorTvOs)
                    {
                        this.ActionButton.Hidden = true;
                    }
                    else
                    {
                        this.ActionButton.Hidden = false;
                        this.ActionButton.Text = I18n.Other.Get("activityDetailTrainingDiaryButton");
                        this.ActionButton.OnClick.RemoveAllListeners();
                        // activityId is captured per call, so the diary opens for the id passed to
                        // the most recent Set.
                        this.ActionButton.OnClick.AddListener(() => { showTrainingDiaryAction?.Invoke(activityId); });
                        this.ActionButton.SetPreferredWidth();
                    }

                    break;
            }

            // The icon is drawn at half its native size and everything is re-laid out, because
            // texts and button width may have changed.
            this.importStateImage.Size = this.importStateImage.NativeSize / 2;
            this.LayoutChildren();
        }
    }
}
