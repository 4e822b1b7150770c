/*
 * Login screen that hosts a user list, a login form, a version label, social sign-in buttons, a
 * language dropdown and a waiting overlay, and forwards user actions to a LoginScreenController it
 * attaches to its own object. Awake attaches the controller so Initialize can hook its login start
 * and failure callbacks, which toggle the overlay and push validation results into the form.
 * Subclasses supply the concrete user list and login box, and LayoutChildren centres them and
 * lines up the social buttons from the bottom right. Asynchronous login paths disable their
 * trigger or set a flag while a request is pending.
 */
using System;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Login;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Login.SignUp;
using Sydenor.UI.Login.User;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;

namespace Sydenor.UI.Login
{
    public abstract class LoginScreenBase : BaseSignUpScreen
    {
        public const int ScreenInset = 20;
        public const int InnerWidth = 560;
        /// <summary>
        /// Caps how many user pages are shown side by side.
        /// </summary>
        public const int MaxUsersOnScreen = 5;

        /// <summary>
        /// Set while a login by saved user id is pending, so further selections are ignored.
        /// </summary>
        private bool loginByIdInProgress;

        protected LoginScreenController screenController;
        /// <summary>
        /// Pixel gaps between the social buttons and the right and bottom edges.
        /// </summary>
        protected float socialsRightInset = 32;
        protected float socialsBottomInset = 32;

        protected UserListViewBase userList;
        protected UILabel versionLabel;
        protected UIWaitingIndicatorView waitingScreen;

        protected LoginBoxViewBase loginBox;
        protected UILabel socialsLabel;
        protected UIButton appleButton;
        protected UIButton facebookButton;
        protected UIDropdown languageDropdown;

        protected abstract LoginBoxViewBase CreateLoginBox();
        protected abstract UserListViewBase CreateUserList();

        protected override void Awake()
        {
            base.Awake();

            // Added here, before Initialize, because Initialize assigns the controller's callbacks
            // and passes its handlers to the form and the dropdown.
            screenController = this.AddComponent<LoginScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            screenController.LoginStarted = () =>
            {
                // The overlay is created at the end of Initialize; these lambdas read it only when
                // the controller fires them.
                waitingScreen.Show();
                // Passing the validator lets the form show or clear per-field errors each time a
                // login starts or fails.
                loginBox.OnValidation(screenController.LoginInputValidator);
            };

            screenController.LoginFailed = () =>
            {
                waitingScreen.Hide();
                loginBox.OnValidation(screenController.LoginInputValidator);
            };

            userList = CreateUserList();
            userList.UserSelected = OnUserSelected;
            userList.UserRemoved = OnUserRemoved;
            // This height is provisional; LayoutChildren sets it to 80.
            userList.Height = 126;
            userList.PageInsets = new Insets(2, 0, 2, 0);

            loginBox = CreateLoginBox();
            InitLoginBox();

            versionLabel = LabelFactory.Create(transform, "v" + Application.version);
            versionLabel.name = "versionLabel";
            versionLabel.Alignment = TextAnchor.UpperRight;
            versionLabel.Font = Fonts.WorkSansBlack;
            versionLabel.Width = 150;

            socialsLabel = LabelFactory.Create(transform);
            socialsLabel.name = "socialsLabel";
            socialsLabel.Text = I18n.Other.Get("loginJoinWith");
            socialsLabel.Size = new Vector2(300, 20);
            socialsLabel.Alignment = TextAnchor.MiddleRight;

            // Each social button exists only when LoginManager reports that login method, and the
            // field stays null otherwise, which the layout checks for.
            if (LoginManager.IsAppleLoginSupported)
            {
                appleButton = ButtonFactory.CreateSocials(transform,
                    Colors.White, Colors.Black, Colors.Black, Colors.White, 1,
                    Resources.Load<Sprite>("Images/Icons/icon-apple"), new Vector2(13, 13));
                appleButton.name = "appleButton";
                appleButton.OnClick.AddListener(OnAppleButtonClick);
            }

            if (LoginManager.IsNativeFacebookLoginSupported || LoginManager.IsBrowserFacebookLoginSupported)
            {
                facebookButton = ButtonFactory.CreateSocials(transform,
                    Colors.White, Colors.Facebook, Colors.Facebook, Colors.White, 1,
                    Resources.Load<Sprite>("Images/Icons/icon-facebook"), new Vector2(6, 12));
                facebookButton.name = "facebookButton";
                facebookButton.OnClick.AddListener(OnFacebookButtonClick);
            }

            languageDropdown = DropdownFactory.Create(RectTransform, "languageDropdown");
            languageDropdown.SetItems(I18n.Instance.SupportedLangLongs);
            // Preselects the entry that matches the current language.
            languageDropdown.SelectedIndex = I18n.Instance.SupportedLangLongs.IndexOf(I18n.Instance.LangLong);
            languageDropdown.SetScale(0.73f);
            languageDropdown.BorderColor = Colors.White;
            languageDropdown.BorderWidth = 1f;
            languageDropdown.OnValueChanged.AddListener(screenController.LanguageChanged);

            // With no social button, the label that introduces them is hidden.
            if (appleButton == null && facebookButton == null)
                socialsLabel.Hidden = true;

            waitingScreen = UIRect.Create<UIWaitingIndicatorView>(transform, "waitingScreen");
            waitingScreen.SetTarget(this);
        }

        public void ShowWaitingScreen()
        {
            waitingScreen.Show();
        }

        public void HideWaitingScreen()
        {
            waitingScreen.Hide();
        }

        /// <summary>
        /// Switches the name placeholder between the email text and the user-name text.
        /// </summary>
        public void SetLoginWithEmailOnly(bool loginWithEmailOnly)
        {
            string placeholderStringId = loginWithEmailOnly ? "signupEmailPlaceholder" : "loginUserNameField";
            loginBox.NameInput.PlaceholderText = I18n.Other.Get(placeholderStringId);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            versionLabel.Layout(1, 0, 1, 0, 0, 30, 29, 0);
            languageDropdown.Position = new Vector2(40, 40);

            // Example: with 3 saved users, 3 pages are visible; with 8 saved users, only 5 are.
            userList.VisiblePageCount = Mathf.Min(MaxUsersOnScreen, userList.PageCount);
            float pageWidth = 68 + userList.PageInsets.leftRight;
            // The width is the page count times each page's 68 pixels plus its horizontal insets,
            // capped at the screen width.
            userList.Width = Mathf.Min(Width, userList.VisiblePageCount * pageWidth);
            userList.Height = 80;
            userList.Layout(0.5f, 0, 0.5f, 0, 0, 192, 0, 0);

            loginBox.Top = 288;
            loginBox.CenterX = Width / 2;

            // Buttons are placed right to left: Facebook at the edge, Apple 16 pixels to its left,
            // then the label ends where the next button would go. With a 1280-pixel width,
            // Facebook's right edge is at 1248.
            float nextButtonX = Width - socialsRightInset;
            if (facebookButton != null)
            {
                facebookButton.Right = nextButtonX;
                facebookButton.Bottom = Height - socialsBottomInset;
                nextButtonX = facebookButton.Left - 16;
            }
            if (appleButton != null)
            {
                appleButton.Right = nextButtonX;
                appleButton.Bottom = Height - socialsBottomInset;
                nextButtonX = appleButton.Left - 16;
            }

            if (facebookButton != null || appleButton != null)
            {
                // The label follows the vertical centre of whichever button exists, preferring
                // Facebook.
                socialsLabel.CenterY = (facebookButton != null) ? facebookButton.CenterY : appleButton.CenterY;
                socialsLabel.Right = nextButtonX;
            }
            else
            {
                // With no social buttons, the unused label moves to the framework's inactive
                // position.
                socialsLabel.Position = InactivePosition;
            }
        }

        protected virtual void OnUserRemoved(int userId)
        {
            // Requests a fresh layout so the user list width follows the new page count.
            NeedsLayoutChildren = true;
        }

        private async void OnUserSelected(int userId)
        {
            // Drops taps while an id login is running, so only one runs at a time.
            if (loginByIdInProgress)
                return;

            try
            {
                loginByIdInProgress = true;
                await screenController.LoginById(userId);
            }
            finally
            {
                // Reset in finally so a login that throws does not leave selection blocked.
                loginByIdInProgress = false;
            }
        }

        private void InitLoginBox()
        {
            loginBox.LoginButtonClicked = OnLoginButtonClicked;
            loginBox.ForgottenPasswordButtonClicked = screenController.ForgottenPassword;
            loginBox.SignUpButtonClicked = screenController.ShowSignUp;
            // The form's width, which its UpdateInnerWidth reads.
            loginBox.Width = 335;
        }

        private async void OnLoginButtonClicked(string username, string password, bool rememberMe)
        {
            // Disabled while the request is pending to block repeated submits.
            loginBox.LoginButton.Interactable = false;
            await screenController.LoginAsync(username, password, rememberMe);
            loginBox.LoginButton.Interactable = true;
        }

        private void OnAppleButtonClick()
        {
            ShowWaitingScreen();
            appleButton.Interactable = false;
            screenController.SignInWithApple(true, status =>
            {
                // The callback can arrive after the screen is destroyed; in that case its controls
                // are not touched.
                if (IsDestroyed())
                    return;

                HideWaitingScreen();
                appleButton.Interactable = true;
            });
        }

        private void OnFacebookButtonClick()
        {
            // No overlay is shown and the button stays enabled here.
            screenController.LoginWithFacebook(true);
        }
    }
}
