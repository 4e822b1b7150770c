/*
 * Builds the shared model-setup screen: a title, a rider preview, gender, jersey-colour and
 * skin-colour pickers, a jersey grid and, for the cycling profile only, a road/time-trial toggle.
 * Subclasses supply the title and model views, and CreateScreen picks among the desktop and mobile
 * subclasses. Input from the pickers, grid and toggle goes to ModelSetupScreenController, which
 * records each change and calls back the Set and SetModel methods to update the preview and the
 * highlight. Initialize wires the controls, LayoutChildren positions them, and the controller's
 * Start fills the pickers.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using Sydenor.UI.Common.Picker.Colour;
using Sydenor.UI.Common.Picker.Gender;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile
{
    public abstract class ModelSetupScreenBase : ScreenWithBackground
    {
        protected const float DefaultZ = -2000f;

        /// <summary>
        /// Toggle positions: index 0 is road and index 1 is time trial. The switch methods below
        /// map between these indexes and BikeType.
        /// </summary>
        private const int RoadBikeIndex = 0;
        private const int TimeTrialBikeIndex = 1;
        
        protected TitleViewBase titleView;

        public UICachedRawImageView CareerLevelLogo { get; private set; }

        protected UILabel colorLabel;
        protected UIColorPicker colorPicker;

        protected UILabel skinColorLabel;
        protected UIColorPicker skinColorPicker;

        protected UILabel genderLabel;
        protected UIGenderPicker genderPicker;

        protected JerseyListView jerseyListView;

        public BaseModelView ModelView { get; private set; }

        protected UIToggleBar bikeToggleBar;

        private UILabel jerseyTypeLabel;

        public ModelSetupScreenController Controller { get; private set; }

        public static ModelSetupScreenBase CreateScreen()
        {
            return CreateScreen<ModelSetupScreenBase, ModelSetupScreenDesktop, ModelSetupScreenMobile, ModelSetupScreenDesktop>();
        }
        
        protected override void Awake()
        {
            base.Awake();
            // Initialize reads Controller.CurrentSportProfile, which the controller's own Awake
            // sets, so the controller must exist before Initialize runs.
            Controller = this.AddComponent<ModelSetupScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            titleView = CreateTitleView();
            titleView.SetTitle(I18n.Other.Get("userProfileModelSetupTitle"));
            titleView.CloseButtonAction = Close;
            // Selects the close button in the event system so it has initial focus.
            titleView.CloseButton.ButtonComponent.Select();

            ModelView = CreateModelView();

            CareerLevelLogo = Create<UICachedRawImageView>(transform, "CareerLevelLogo");
            CareerLevelLogo.Size = new UnityEngine.Vector2(445, 50);

            jerseyTypeLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBlack);
            jerseyTypeLabel.name = "jerseyTypeLabel";
            jerseyTypeLabel.Text = I18n.Other.Get("userProfileModelSetupJerseyTitle");
            jerseyTypeLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;

            jerseyListView = Create<JerseyListView>(transform);
            jerseyListView.AllowsSelection = true;
            jerseyListView.JerseySelected = OnJerseySelected;

            genderLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            genderLabel.Size = new UnityEngine.Vector2(120, 25);
            genderLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            genderPicker = Create<UIGenderPicker>(transform);
            genderLabel.Text = I18n.Other.Get("labelGender");
            // A gender change updates the preview, re-filters the jersey grid for that gender, and
            // records the change for saving.
            genderPicker.ItemChangedAction = genderData =>
            {
                SetModelGender(genderData.Gender);
                jerseyListView.Controller.ChangeGender(genderData.Gender);
                Controller.SetGender(genderData.Gender);
            };

            colorLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            colorLabel.Size = new UnityEngine.Vector2(120, 25);
            colorLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            colorLabel.Text = I18n.Other.Get("labelColor");
            colorPicker = Create<UIColorPicker>(transform);
            // Jersey colour goes to the preview and to the controller, which records it and raises
            // UserColorChange.
            colorPicker.ItemChangedAction = color =>
            {
                SetModelJerseyColor(color);
                Controller.SetUserColor(color);
            };

            skinColorLabel = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            skinColorLabel.Text = I18n.Other.Get("labelSkin");
            skinColorLabel.Size = new UnityEngine.Vector2(120, 25);
            skinColorLabel.Alignment = UnityEngine.TextAnchor.MiddleLeft;
            skinColorPicker = Create<UIColorPicker>(transform);
            skinColorPicker.ItemChangedAction = color =>
            {
                ModelView.SetSkinColor(color);
                Controller.SetSkinColor(color);
            };

            // Outside cycling, bikeToggleBar stays null; SetBikeType and LayoutChildren check for
            // that.
            if (Controller.CurrentSportProfile == SportProfile.Cycling)
            {
                bikeToggleBar =
                    ToggleBarFactory.Create(transform,
                        GetBikeTypeString(GetBikeTypeFromIndex(RoadBikeIndex)),
                        GetBikeTypeString(GetBikeTypeFromIndex(TimeTrialBikeIndex)));
                bikeToggleBar.name = "bikeToggleBar";
                // Starts on road; the controller's Start later moves it to the device set's bike
                // type through SetBikeType.
                bikeToggleBar.SelectedIndex = 0;
                bikeToggleBar.Inset = 40;
                bikeToggleBar.SetPreferredWidth();
                bikeToggleBar.OnValueChanged.AddListener(OnBikeTypeChanged);
                bikeToggleBar.Z = DefaultZ;
            }

            genderPicker.Z = DefaultZ;
            genderLabel.Z = DefaultZ;
            skinColorPicker.Z = DefaultZ;
            skinColorLabel.Z = DefaultZ;
            colorLabel.Z = DefaultZ;
            colorPicker.Z = DefaultZ;
            titleView.Z = DefaultZ;
            jerseyTypeLabel.Z = DefaultZ;
            jerseyListView.Z = DefaultZ;
        }

        /// <summary>
        /// selectedIndex must lie inside items. The controller passes Array.IndexOf, which returns
        /// -1 for a gender not in the array, and items[-1] throws.
        /// </summary>
        public void SetGenderItems(UserGender[] items, int selectedIndex = 0)
        {
            var selected = items[selectedIndex];
            var models = new List<GenderViewData>();

            foreach (var value in items)
            {
                models.Add(GenderViewData.GetGenderViewData(value));
            }
            
            // The picker receives view data for every gender plus the selected one.
            genderPicker.Set(GenderViewData.GetGenderViewData(selected), models.ToArray());
        }

        public void SetSkinColorItems(UnityEngine.Color[] items, int selectedIndex = 0)
        {
            // The same index rule as SetGenderItems applies: selectedIndex must be a valid index
            // into items.
            skinColorPicker.Set(items[selectedIndex], items);
        }

        public void SetUserColorItems(UnityEngine.Color[] items, int selectedIndex = 0)
        {
            colorPicker.Set(items[selectedIndex], items);
        }
        
        public void SetCareerLevel(UserCareerData career)
        {
            CareerLevelLogo.Url = career.LogoHorizontalUrl;
        }

        public void SetBikeType(BikeType bikeType)
        {
            // There is no toggle outside the cycling profile, so the call is ignored there.
            if (bikeToggleBar != null)
            {
                bikeToggleBar.SelectedIndex = GetIndexFromBikeType(bikeType);
            }
        }
        
        public void InitModel(UserGender gender, UnityEngine.Color skinColor, UnityEngine.Color jerseyColor, int jerseyId, BikeType bikeType)
        {
            // Only a RiderModelView shows a bike, so only it receives the bike type; other model
            // views get the remaining values.
            if (ModelView is RiderModelView riderModelView)
            {
                riderModelView.Initialize(gender, skinColor, jerseyColor, jerseyId, bikeType);
            }
            else
            {
                ModelView.Initialize(gender, skinColor, jerseyColor, jerseyId);
            }
        }

        /// <summary>
        /// Called back by the controller after a jersey click. It updates the preview and moves the
        /// grid highlight to the same id.
        /// </summary>
        public void SetModelJersey(int jerseyId)
        {
            ModelView.SetJersey(jerseyId);
            jerseyListView.SetJerseyViewActive(jerseyId);
        }

        public void SetModelJerseyColor(UnityEngine.Color color)
        {
            ModelView.SetJerseyColor(color);
        }

        public void SetModelGender(UserGender gender)
        {
            ModelView.SetGender(gender);
        }

        public void SetModelBike(BikeType bikeType)
        {
            // Model views that are not RiderModelView ignore bike changes.
            if (ModelView is RiderModelView riderModelView)
            {
                riderModelView.SetBike(bikeType);
            }
        }
        
        protected void OnJerseySelected(int id)
        {
            Controller.SetJersey(id);
        }

        protected void OnBikeTypeChanged(int index)
        {
            BikeType bikeType = GetBikeTypeFromIndex(index);
            Controller.SetBikeType(bikeType);
        }

        /// <summary>
        /// Any index other than 0 or 1 throws ArgumentOutOfRangeException.
        /// </summary>
        private BikeType GetBikeTypeFromIndex(int index)
        {
            switch (index)
            {
                case RoadBikeIndex:
                    return BikeType.Road;
                case TimeTrialBikeIndex:
                    return BikeType.TimeTrial;
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
        
        /// <summary>
        /// Any other value, including BikeType.Unspecified, throws ArgumentOutOfRangeException.
        /// </summary>
        private int GetIndexFromBikeType(BikeType bikeType)
        {
            switch (bikeType)
            {
                case BikeType.Road:
                    return RoadBikeIndex;
                case BikeType.TimeTrial:
                    return TimeTrialBikeIndex;
                default:
                    throw new ArgumentOutOfRangeException(nameof(bikeType));
            }
        }
        
        private string GetBikeTypeString(BikeType bikeType)
        {
            switch (bikeType)
            {
                case BikeType.Road:
                    return I18n.Other.Get("toogleBikeTypeTimeRoad");
                case BikeType.TimeTrial:
                    return I18n.Other.Get("toogleBikeTypeTimeTrial");
                default:
                    throw new ArgumentOutOfRangeException(nameof(bikeType));
            }
        }

        protected abstract TitleViewBase CreateTitleView();
        protected abstract BaseModelView CreateModelView();

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            ModelView.Layout(0.5f, 0, 0, 0, 116, 125, 0, 0);
            CareerLevelLogo.Layout(0.5f, 0, 0, 0, 22, 195, 0, 0);

            // The pickers and labels form one row under the title, starting 467 left of centre.
            // Each element sits 10 to the right of the previous one and is vertically centred on
            // the gender picker.
            genderPicker.Top = titleView.Bottom;
            genderPicker.Left = CenterX - 467;

            genderLabel.Left = genderPicker.Right + 10;
            genderLabel.CenterY = genderPicker.CenterY;

            colorPicker.CenterY = genderPicker.CenterY;
            colorPicker.Left = genderLabel.Right + 10;

            colorLabel.Left = colorPicker.Right + 10;
            colorLabel.CenterY = colorPicker.CenterY;

            skinColorPicker.CenterY = colorPicker.CenterY;
            skinColorPicker.Left = colorLabel.Right + 10;

            skinColorLabel.Left = skinColorPicker.Right + 10;
            skinColorLabel.CenterY = skinColorPicker.CenterY;

            // The jersey label and the grid share this width.
            int jerseyListWidth = 440;
            
            jerseyTypeLabel.Top = genderPicker.Bottom + 50;
            jerseyTypeLabel.Left = genderPicker.Left; 
            jerseyTypeLabel.Size = new UnityEngine.Vector2(jerseyListWidth, 50);

            jerseyListView.Top = jerseyTypeLabel.Bottom + 20;
            jerseyListView.Left = jerseyTypeLabel.Left - 30; 
            // The grid fills the remaining height, leaving a 40 margin at the bottom. For example,
            // with a height of 1000 and the grid top at 300, the grid is 660 tall.
            jerseyListView.Size = new UnityEngine.Vector2(jerseyListWidth, Height - jerseyListView.Top - 40);
            // Reassigned on each layout pass. When new buttons are mapped, the highlight is
            // re-applied to the jersey the preview currently wears.
            jerseyListView.ItemsAdded = () => { jerseyListView.SetJerseyViewActive(ModelView.JerseyId); };

            if (bikeToggleBar != null)
            {
                // The toggle is centred horizontally on the career logo and sits 40 above the
                // bottom edge.
                bikeToggleBar.CenterX = CareerLevelLogo.CenterX;
                bikeToggleBar.Bottom = Height - 40;
            }
        }
    }
}
