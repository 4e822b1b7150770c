/*
 * Builds the sign-up profile form (nickname, gender, units, weight, date of birth, country) and
 * submits it through a controller component attached to the same game object. The screen creates
 * the widgets, exposes getters and setters for their values, and swaps the whole form for a
 * country list when the country field is tapped; subclasses position everything in LayoutChildren
 * and may wire focus order in UpdateNavigation. The controller reads values back from the screen,
 * debounces nickname edits before asking the API whether the name is free, and validates every
 * field. It then sends the user update followed by account activation, copies the result into
 * local storage and moves on to the next screen. The screen's Awake adds the controller, and the
 * controller's Start looks the screen up again and fills gender and units from stored user data,
 * so those widgets must already exist by then.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Api;
using Sydenor.Backend.Login;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using MPCommon.Messages;
using Sydenor.Backend.Analytics.GoogleAnalytic;
using PeldaRia.UI.Util;
using PeldaRia.UI.ListView;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    /// <summary>
    /// Shared base for the desktop and mobile profile screens: it owns every widget and its
    /// behaviour, but leaves positions to LayoutChildren overrides and focus links to
    /// UpdateNavigation.
    /// </summary>
    public class EditUserProfileScreenBase : BaseSignUpScreen
    {
        protected UILabel detailsLabel;
        protected UIErrorHighlightedInputField userNameInput;
        protected UIInputField genderInputField;
        protected UIToggleBar genderToggleBar;
        protected UIInputField unitsInputField;
        protected UIToggleBar unitsToggleBar;
        protected UIDatePicker dateOfBirthPicker;
        protected UIErrorHighlightedInputField weightInput;
        protected UIButton countrySelectionButton;
        protected UIErrorHighlightedInputField countryInput;
        protected UIImage countryInputArrow;
        protected UIView countriesListViewHeader;
        protected UILabel countriesListViewHeaderLabel;
        protected UIListView countriesListView;

        /// <summary>
        /// Size of the country list and its header, chosen per platform in Awake and applied when
        /// Initialize creates those views.
        /// </summary>
        private int listViewHeight;
        private int listViewWidth;

        private EditUserProfileScreenController Controller { get; set; }
        protected UIButton ContinueButton { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // A Platform() value of 0 gets the smaller 300 x 410 list; any other value gets 447 x
            // 543.
            listViewHeight = UIScreenUtil.Platform() == 0 ? 410 : 543;
            listViewWidth = UIScreenUtil.Platform() == 0 ? 300 : 447;

            // Only the component is added here; the controller finds this screen again in its own
            // Start through GetScreen.
            Controller = this.AddComponent<EditUserProfileScreenController>();
        }

        protected override void Update()
        {
            base.Update();
            // Weight has no change listener of its own, so its error is cleared here every frame
            // while the field has focus.
            RemoveErrorIfFocused(weightInput);
        }

        protected override void Initialize()
        {
            base.Initialize();

            userNameInput = InputFieldFactory.CreateErrorHighlighted(this.transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            userNameInput.Height = 48;
            userNameInput.PlaceholderText = I18n.Other.Get("signupNicknamePlaceholder");
            userNameInput.name = "userNameInput";
            userNameInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
            userNameInput.OnValueChanged.AddListener(OnUsernameValueChanged);

            detailsLabel = LabelFactory.Create(this.transform, 14, FontTypeFace.Proportional);
            detailsLabel.name = "detailsLabel";
            detailsLabel.Text = I18n.Other.Get("userProfileDetailsLabel");

            genderInputField = InputFieldFactory.Create(this.transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            genderInputField.name = "genderInputField";
            genderInputField.PlaceholderText = I18n.Other.Get("userProfileGenderPlaceholder");
            // The field only frames the toggle bar placed inside it; with raycasts off, taps are
            // not taken by the field.
            genderInputField.RaycastTarget = false;
            genderInputField.Height = 48;
            genderToggleBar = ToggleBarFactory.Create(genderInputField.transform, new[] {
            I18n.Other.Get("userProfileGenderMale"),
            I18n.Other.Get("userProfileGenderFemale")
            });
            genderToggleBar.name = "genderToggleBar";
            SetToggleBarStyle(genderToggleBar);
            // Index 0 is Male, the same mapping GetGender and SetGender use.
            genderToggleBar.SelectedIndex = 0;

            unitsInputField = InputFieldFactory.Create(this.transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            unitsInputField.name = "unitsInputField";
            unitsInputField.PlaceholderText = I18n.Other.Get("userProfileUnitsPlaceholder");
            unitsInputField.RaycastTarget = false;
            unitsInputField.Height = 48;
            unitsToggleBar = ToggleBarFactory.Create(unitsInputField.transform, new[] {
            I18n.Other.Get("userProfileUnitsMetric"),
            I18n.Other.Get("userProfileUnitsImperial")
            });
            unitsToggleBar.name = "unitsToggleBar";
            SetToggleBarStyle(unitsToggleBar);
            unitsToggleBar.SelectedIndex = 0;
            // Index 0 is Metric; changing the selection rewrites the weight placeholder so its
            // unit follows the toggle.
            unitsToggleBar.OnValueChanged.AddListener(OnUnitsToggleBarValueChanged);

            dateOfBirthPicker = DatePickerFactory.Create(this.transform, I18n.General.Get("dateOfBirthLabel"), string.Empty);
            dateOfBirthPicker.ErrorMessageText = I18n.General.Get("invalidDateErrorMessage");
            // Showing or hiding the date error changes the picker's height, so the whole layout is
            // redone.
            dateOfBirthPicker.ErrorMessageVisibilityChanged = LayoutChildren;
            
            weightInput = InputFieldFactory.CreateErrorHighlighted(this.transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            weightInput.name = "weightInput";
            // Decimal entry may still contain a comma; ValidateInputData turns commas into dots
            // before validating.
            weightInput.ContentType = UnityEngine.UI.InputField.ContentType.DecimalNumber;
            weightInput.KeyboardType = TouchScreenKeyboardType.DecimalPad;
            weightInput.PlaceholderText = I18n.Other.Get("userProfileWeightPlaceholder");
            weightInput.Height = 48;
            weightInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;

            countryInput = InputFieldFactory.CreateErrorHighlighted(this.transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            countryInput.name = "countryInput";
            countryInput.PlaceholderText = I18n.Other.Get("countrySelectionPlaceholderText");
            countryInput.Height = 48;
            countryInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;
            // Read-only because the country comes from the list; the transparent button laid over
            // this field is what opens it.
            countryInput.InputFieldComponent.readOnly = true;

            countryInputArrow = UIRect.Create<UIImage>();
            countryInputArrow.Parent = countryInput.transform;
            countryInputArrow.Sprite = Resources.Load<Sprite>("Images/Icons/arrow-down");
            countryInputArrow.Color = Colors.Black;
            countryInputArrow.Size = DropdownFactory.IconSize;

            countrySelectionButton = ButtonFactory.CreateTransparent(countryInput.transform, null, null, ButtonSize.Plain, ButtonStyle.Plain);
            countrySelectionButton.Height = 48;
            countrySelectionButton.SetCornerRadius(float.MaxValue);
            countrySelectionButton.OnClick.AddListener(ShowCountries);

            ContinueButton = CreateContinueButton(this.transform);
            ContinueButton.OnClick.AddListener(OnContinueButtonClick);

            // Header and list start hidden; HideCountries(false) is the only place in this class
            // that reveals them.
            countriesListViewHeader = UIRect.Create<UIView>(this.transform, "countriesListViewHeader");
            countriesListViewHeader.Size = new Vector2(listViewWidth, 73);
            countriesListViewHeader.BackgroundColor = Colors.Black;
            countriesListViewHeader.CornerRadius = new Vector4(16, 16, 0, 0);
            countriesListViewHeader.Hidden = true;

            countriesListViewHeaderLabel = LabelFactory.Create(countriesListViewHeader.transform, 25, FontTypeFace.Proportional);
            countriesListViewHeaderLabel.Color = Colors.White;
            countriesListViewHeaderLabel.Text = I18n.Other.Get("countrySelectionHeaderText");
            countriesListViewHeaderLabel.Hidden = true;

            countriesListView = UIRect.Create<UIListView>(this.transform, "countriesListView");
            countriesListView.Hidden = true;
            countriesListView.Size = new Vector2(listViewWidth, listViewHeight);
            countriesListView.CornerRadius = new Vector4(0, 0, 16, 16);
            countriesListView.BackgroundColor = Colors.Black80;
            // OnCountrySelected reads the chosen entry back out of this data source's Data by row.
            countriesListView.DataSource = new CountriesListViewDataSource();
            countriesListView.OnItemSelected.AddListener(OnCountrySelected);
            // Scrolling changes which cells are visible, so focus links are rebuilt to point at
            // the current ones.
            countriesListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
            countriesListView.SetScrollbarThickness(6);
            ScrollViewFactory.SetStyle(countriesListView);
        }

        public string GetUserName()
        {
            return userNameInput.Text;
        }

        public UserGender GetGender()
        {
            return genderToggleBar.SelectedIndex == 0 ? UserGender.Male: UserGender.Female;
        }

        /// <summary>
        /// Index 0 maps to Metric and anything else to English; the controller's WeightUnit and
        /// weight limits build on this.
        /// </summary>
        public PeldaRia.Utils.Units.UnitSystem GetUnits()
        {
            return unitsToggleBar.SelectedIndex == 0 ? PeldaRia.Utils.Units.UnitSystem.Metric : PeldaRia.Utils.Units.UnitSystem.English;
        }

        public string GetWeight()
        {
            return weightInput.Text;
        }

        public DateTime GetDateOfBirth()
        {
            return dateOfBirthPicker.Date;
        }

        /// <summary>
        /// Display name of the chosen country; the validator checks this text, while the two-letter
        /// code actually sent is kept in the controller.
        /// </summary>
        public string CountrySelectionText {
            get { return countryInput.Text; }
            set { countryInput.Text = value; }
        }
        public void SetGender(UserGender gender)
        {
            // Casts the enum to int: 0 selects the first toggle, any other value the second.
            genderToggleBar.SelectedIndex = (int) gender == 0 ? 0 : 1;
        }

        public void SetUnits(PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            unitsToggleBar.SelectedIndex = (int) unitSystem == 0 ? 0 : 1;
            // Refreshes the placeholder directly so its unit matches the system just set.
            UpdateWeightInputPlaceholder();
        }

        private void ShowCountries()
        {
            // Passing false hides the form and shows the list; the data is reloaded on every
            // opening.
            HideCountries(false);
            countriesListView.ReloadData();
        }

        /// <summary>
        /// Only the row is used to index Data; the section is ignored. The visible name fills the
        /// field, the controller keeps the two-letter code, the form comes back and any earlier
        /// country error is cleared.
        /// </summary>
        private void OnCountrySelected(int section, int row)
        {
            var countryIso3166 = (countriesListView.DataSource as CountriesListViewDataSource).Data[row];
            CountrySelectionText = countryIso3166.Name;
            Controller.OnCountrySelected(countryIso3166.TwoLetterCode);
            HideCountries();
            countryInput.SetError(false, null);
        }

        /// <summary>
        /// With hide true the list is hidden and the form shown; with false the reverse. Every form
        /// widget always gets the opposite visibility of the three list parts, and focus links are
        /// rebuilt for whichever is now showing.
        /// </summary>
        public void HideCountries(bool hide = true)
        {
            userNameInput.Hidden = !hide;
            detailsLabel.Hidden = !hide;
            genderInputField.Hidden = !hide;
            genderToggleBar.Hidden = !hide;
            weightInput.Hidden = !hide;
            unitsInputField.Hidden = !hide;
            dateOfBirthPicker.Hidden = !hide;
            countryInput.Hidden = !hide;
            countrySelectionButton.Hidden = !hide;
            countryInputArrow.Hidden = !hide;
            ContinueButton.Hidden = !hide;
            countriesListView.Hidden = hide;
            countriesListViewHeader.Hidden = hide;
            countriesListViewHeaderLabel.Hidden = hide;
            UpdateNavigation();
        }

        /// <summary>
        /// Empty here; the desktop screen overrides it to link widgets for directional focus.
        /// </summary>
        protected virtual void UpdateNavigation()
        {
        }

        private async void OnContinueButtonClick()
        {
            // On failure the field errors have already been shown by OnValidation, so nothing more
            // happens here.
            if (!Controller.ValidateInputData())
            {
                return;
            }

            // Disabled while the requests run so a second click cannot submit twice; finally
            // re-enables it.
            ContinueButton.Interactable = false;
            try
            {
                await Controller.SendAndActivateUserProfile();

                // The screen may be destroyed during the await, so nothing touches it afterwards.
                if (IsDestroyed())
                {
                    return;
                }

                Controller.ShowSportProfileSelectionOrDashboard();
            }
            catch (ApiErrorException exception)
            {
                FlashMessageFactory.CreateError(exception.Error.Message, PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6f).Show();
            }
            catch (Exception exception)
            {
                FlashMessageFactory.CreateError(exception.Message, PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6f).Show();
            }
            finally
            {
                if(!IsDestroyed())
                {
                    ContinueButton.Interactable = true;
                }
            }
        }

        /// <summary>
        /// Applies the validator's last results per key; a null message clears that field's error,
        /// a non-null one shows it.
        /// </summary>
        public void OnValidation(EditProfileInputValidator validator)
        {
            var error = validator.GetErrorMessage("weight");
            weightInput.SetError(error != null, error);

            error = validator.GetErrorMessage("nickname");
            userNameInput.SetError(error != null, error);

            error = validator.GetErrorMessage("country");
            countryInput.SetError(error != null, error);

            dateOfBirthPicker.ValidateAndShowError();

            var dateOfBirth = dateOfBirthPicker.Date;
            // MinValue means no date chosen, which the picker reports itself; otherwise anyone
            // born under 15 years ago gets a flash. E.g. born 10 years ago: adding 15 years lands
            // 5 years in the future, so the message shows.
            if (dateOfBirth > DateTime.MinValue && dateOfBirth.AddYears(15) > DateTime.Now)
            {
                FlashMessageFactory.CreateError(I18n.General.Get("minimumAgeErrorMessage"), PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6f).Show();
            }

            // Error labels add or remove height, so positions are recomputed after all of them are
            // set.
            LayoutChildren();
        }

        /// <summary>
        /// Called by the controller when the nickname is reported as taken.
        /// </summary>
        public void UnavailableUsername()
        {
            userNameInput.SetError(true, I18n.Other.Get("unavailableUsernameErrorMessage"));
            LayoutChildren();
        }
        
        private void OnUsernameValueChanged(string change)
        {
            // Every keystroke restarts the controller's debounce timer before the focused field's
            // error is cleared.
            Controller.UsernameTextChanged(change);
            RemoveErrorIfFocused(userNameInput);
        }
        
        private void OnUnitsToggleBarValueChanged(int index)
        {
            UpdateWeightInputPlaceholder();
        }

       /// <summary>
       /// E.g. with Imperial selected WeightUnit is Pound, so the placeholder becomes the localized
       /// weight text followed by the formatted pound unit in square brackets.
       /// </summary>
       private void UpdateWeightInputPlaceholder()
        {
            string unit = PeldaRia.Utils.Formatters.UnitFormatter.FormatUnit(Controller.WeightUnit);
            weightInput.PlaceholderText = I18n.Other.Get("userProfileWeightPlaceholder") + " [" + unit + "]";
        }
    }

    /// <summary>
    /// Logic behind the profile form: nickname availability checks, validation, the upload sequence
    /// and navigation afterwards.
    /// </summary>
    public class EditUserProfileScreenController : BaseScreenController
    {
        private const int UsernameValidationMinimumLength = 3;
        /// <summary>
        /// The nickname is checked only after this many seconds pass without an edit.
        /// </summary>
        private const float TimeoutDuration = .5f;
        private float timeout = TimeoutDuration;
        private string currentUsernameText = "";
        /// <summary>
        /// Text last sent for an availability check; comparing it with currentUsernameText stops
        /// the same name being sent again.
        /// </summary>
        private string validateUsernameText = "";
        /// <summary>
        /// Result of the last availability check; starts true so a name never checked does not fail
        /// ValidateInputData.
        /// </summary>
        private bool usernameAvailability = true;
        private EditUserProfileScreenBase screen;
        private IUserManager userManager;
        private GoogleAnalytics googleAnalytics;
        /// <summary>
        /// Pending availability request; non-null and not completed means a check is in flight.
        /// </summary>
        private Task<bool> validationTask;
        private EditProfileInputValidator EditProfileInputValidator { get; set; }

        /// <summary>
        /// Two-letter code of the picked country, sent as CountryCode; null until a country is
        /// chosen.
        /// </summary>
        private string selectedCountry;

        public PeldaRia.Utils.Units.Unit WeightUnit
        {
            get
            {
                // Kilograms for Metric, pounds for any other system; used for the placeholder and
                // the conversion to kilograms.
                return screen.GetUnits() == PeldaRia.Utils.Units.UnitSystem.Metric ? PeldaRia.Utils.Units.Unit.Kilogram : PeldaRia.Utils.Units.Unit.Pound;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Both services are resolved from the IoC container.
            userManager = Caliburn.Micro.IoC.Get<IUserManager>();
            googleAnalytics = Caliburn.Micro.IoC.Get<GoogleAnalytics>();
        }

        protected override void Start()
        {
            base.Start();

            screen = GetScreen<EditUserProfileScreenBase>();
            // The validator receives delegates rather than numbers, so weight limits and the
            // message follow the unit toggle at validation time.
            EditProfileInputValidator = new EditProfileInputValidator(GetMinimumWeight, GetMaximumWeight, GetWeightErrorMessage);

            // Pre-fills gender and units from the stored user.
            UserData userData = userManager.GetUser();
            screen.SetGender(userData.Gender);
            screen.SetUnits(userData.UnitSystem);
        }

        /// <summary>
        /// Counts the timer down until it goes below zero, then runs the check every frame until
        /// the next edit resets it; UsernameValidationCheck returns early when there is nothing
        /// new.
        /// </summary>
        public void Update()
        {
            if (timeout >= 0)
            {
                timeout -= Time.deltaTime;
            }
            else
            {
                UsernameValidationCheck();
            }
        }

        private void UsernameValidationCheck()
        {
            // Names shorter than 3 characters are never sent.
            if (currentUsernameText.Length < UsernameValidationMinimumLength)
            {
                return;
            }
            
            if(validationTask != null && !validationTask.IsCompleted)
            {
                return;
            }

            // A new text starts a request; an already-checked text only re-applies the unavailable
            // error, every frame while the timer stays expired.
            if (!currentUsernameText.Equals(validateUsernameText))
            {
                ValidateUsername();
            }
            else
            {
                if(!usernameAvailability)
                {
                    screen.UnavailableUsername();
                }
            }
        }

        async Task ValidateUsername()
        {
            if (validationTask == null || validationTask.IsCompleted)
            {
                // The text is recorded before sending, so later frames see it as checked and do
                // not start another request.
                validateUsernameText = currentUsernameText;
                validationTask = new ApiOperationUsernameAvailability(validateUsernameText).SendAsync(false);
                usernameAvailability = await validationTask;
                // The component may be gone when the request finishes, so the screen is not
                // touched then.
                if (IsDestroyed)
                {
                    return;
                }

                if (!usernameAvailability)
                {
                    screen.UnavailableUsername();
                }
            }
        }

        public void UsernameTextChanged(string change)
        {
            currentUsernameText = change;
            // Each change stores the text and restarts the 0.5-second countdown.
            timeout = TimeoutDuration;
        }

        public bool ValidateInputData()
        {
            // Keys must match the ones OnValidation reads back: nickname, weight and country.
            var testingDictionary = new Dictionary<string, string>();

            var userName = screen.GetUserName();
            testingDictionary.Add("nickname", userName);

            // Commas become dots, so "72,5" validates as 72.5; a null text stays null.
            var weight = screen.GetWeight()?.Replace(',', '.');
            testingDictionary.Add("weight", weight);
            
            var country = screen.CountrySelectionText;
            testingDictionary.Add("country", country);
            
            // The form is only valid if the last availability check also passed.
            var isValid = EditProfileInputValidator.ValidateAll(testingDictionary) && usernameAvailability;
            
            var dateOfBirth = screen.GetDateOfBirth();
            // Needs a chosen date at least 15 years before now; DateTime.MinValue means none was
            // picked.
            isValid = isValid && dateOfBirth != DateTime.MinValue && dateOfBirth.AddYears(15) < DateTime.Now;

            // Errors are shown whether or not validation passed.
            screen.OnValidation(EditProfileInputValidator);

            return isValid;
        }

        /// <summary>
        /// Copies the form onto the stored user, then awaits the user update and then activation,
        /// so activation runs only after the update succeeded. Failures are logged and rethrown for
        /// the click handler to show, and the local save happens only after both requests succeed.
        /// </summary>
        public async Task SendAndActivateUserProfile()
        {
            UserData user = userManager.GetUser();
            user.Username = screen.GetUserName();
            user.Gender = screen.GetGender();
            user.UnitSystem = screen.GetUnits();
            // Stored in kilograms whatever unit was typed; e.g. 150 entered in Imperial becomes
            // about 68 kg.
            user.Weight = GetWeightInKilograms();
            user.CountryCode = selectedCountry;
            user.BirthDate = Sydenor.Backend.Utils.DateTimeUtils.FormatDateUtc(screen.GetDateOfBirth());
            user.AccountSet = true;
            
            try
            {
                await new ApiOperationPutUser(user).SendAsync(true);
                await new ApiOperationActivateAccount().SendAsync(true);

                googleAnalytics.LogUserProfileSetUp();
            }
            catch (Exception e)
            {
                log.Warn("SendAndActivateUserProfile fail: " + e.Message);
                throw;
            }

            // Only the fields changed above are copied into the saved user data.
            userManager.Save(userData =>
            {
                userData.Username = user.Username;
                userData.Gender = user.Gender;
                userData.UnitSystem = user.UnitSystem;
                userData.Weight = user.Weight;
                userData.CountryCode = user.CountryCode;
                userData.AccountSet = user.AccountSet;
                userData.BirthDate = user.BirthDate;
            });
        }

        public void ShowSportProfileSelectionOrDashboard()
        {
            // A SelectedSportProfile of 0 leads to sport profile selection; any other value goes
            // to the dashboard.
            if (userManager.GetSettings().SelectedSportProfile == 0)
            {
                GetComponentInParent<UIController>().ShowSportProfileSelection();
                return;
            }

            GetComponentInParent<UIController>().ShowDashboard();
        }

        private float ParseWeight(string weight)
        {
            return PeldaRia.Backend.Utils.ParserUtils.ParseFloat(weight);
        }

        /// <summary>
        /// Parses the raw field text and converts it from the toggled unit to kilograms.
        /// </summary>
        private float GetWeightInKilograms()
        {
            return (float)PeldaRia.Utils.Units.UnitConverter.ConvertMass(ParseWeight(screen.GetWeight()), WeightUnit,
              PeldaRia.Utils.Units.Unit.Kilogram);
        }

        private double GetMinimumWeight()
        {
            // Limits depend on the unit system selected at the moment of the call.
            return UserData.MmdWeight.GetMin(screen.GetUnits());
        }

        private double GetMaximumWeight()
        {
            return UserData.MmdWeight.GetMax(screen.GetUnits());
        }

        private string GetWeightErrorMessage()
        {
            // E.g. limits of 20 and 300 would append " 20.0 - 300.0" to the localized prompt.
            return I18n.Other.Get("PleaseEnterValueBetween") + String.Format(" {0:0.0} - {1:0.0}", GetMinimumWeight(), GetMaximumWeight());
        }

        public void OnCountrySelected(string twoLetterCode)
        {
            selectedCountry = twoLetterCode;
        }
    }
}
