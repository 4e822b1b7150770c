/*
 * Drives the model-setup screen. Start loads the logged-in user's gender, colours, jersey and
 * career, plus the device set's bike type, into the screen, and the screen reports each edit back
 * through the Set methods. Each edit is held in a nullable changed field (null means untouched)
 * and counted in analytics. On close, SaveChanges writes only the touched fields to the user
 * through SaveIf, sending analytics only when something changed. It also applies a chosen bike
 * type to the bike device set and updates the bike weight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.AR;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class ModelSetupScreenController : BaseScreenController
    {
        /// <summary>
        /// Raised after SetUserColor records a new jersey colour.
        /// </summary>
        public Action<Color> UserColorChange;
        
        public UserProfileScreenAnalytics Analytics { get; private set; } = new UserProfileScreenAnalytics();
        private DeviceSetManager deviceSetManager;
        private IUserManager userManager;

        private ModelSetupScreenBase screen;
        private List<ARJerseyData> jerseyList = new List<ARJerseyData>();

        public SportProfile CurrentSportProfile { get; private set; }

        /// <summary>
        /// Fetched from the user manager on every access rather than cached.
        /// </summary>
        private UserData LoggedUser => userManager.GetUser();

        private BikeType? changedBikeType;
        private UserGender? changedUserGender;
        private Color? changedUserColor;
        private Color? changedSkinColor;
        private int? changedJerseyId;
            
        /// <summary>
        /// Falls back to Unspecified when there is no bike device set.
        /// </summary>
        private BikeType BikeType => deviceSetManager.BikeDeviceSet?.BikeType ?? BikeType.Unspecified;

        protected override void Awake()
        {
            base.Awake();
            
            SetCrashHandlerScreenName("model_setup");
            userManager = IoC.Get<IUserManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            screen = GetComponent<ModelSetupScreenBase>();

            CurrentSportProfile = userManager.GetSettings().SelectedSportProfile;
        }

        protected override void Start()
        {
            base.Start();
            UserData user = LoggedUser;

            InitModel(user);

            // Only these two genders are offered, and the user's gender is looked up by its
            // position in this array.
            UserGender[] genders = {UserGender.Male, UserGender.Female};
            screen.SetGenderItems(genders, Array.IndexOf(genders, user.Gender));

            Color skinColor = ColorUtils.FromHex(user.SkinColor);
            // Stored colours are hex strings; the picker opens at the palette index that
            // ColorUtils.IndexOfClosest returns for them.
            screen.SetSkinColorItems(Colors.SkinColors, ColorUtils.IndexOfClosest(Colors.SkinColors, skinColor));

            Color jerseyColor = ColorUtils.FromHex(user.JerseyColor);
            screen.SetUserColorItems(Colors.RiderColors, ColorUtils.IndexOfClosest(Colors.RiderColors, jerseyColor));
            screen.SetCareerLevel(user.Career);
            screen.SetBikeType(BikeType);

            // Requests a layout pass now that the pickers and logo have content.
            screen.NeedsLayoutChildren = true;
        }
        
        private void InitModel(UserData user)
        {
            Color skinColor = ColorUtils.FromHex(user.SkinColor);
            Color jerseyColor = ColorUtils.FromHex(user.JerseyColor);
            
            screen.InitModel(user.Gender, skinColor, jerseyColor, user.JerseyId, BikeType); 
        }

        public void SetUserColor(Color color)
        {
            changedUserColor = color;
            
            Analytics.DressColorEdits();
            Analytics.DressColor(color);

            UserColorChange?.Invoke(color);
        }

        public void SetSkinColor(Color color)
        {
            changedSkinColor = color;
            
            Analytics.SkinColorEdits();
            Analytics.SkinColor(color);
        }

        public void SetJersey(int id)
        {
            // Ignores repeated clicks on the same jersey. The first click always passes because
            // changedJerseyId starts null, even if it is the user's saved jersey.
            if (id == changedJerseyId)
            {
                return;
            }
            
            // SingleOrDefault yields null when no entry has the id, so the analytics name is then
            // null; more than one match throws.
            var jersey = jerseyList.SingleOrDefault(j => j.Id == id);
            
            changedJerseyId = id;
            screen.SetModelJersey(id);
            
            Analytics.JerseyEdits();
            Analytics.Jersey(jersey?.Name);
        }

        public void SetGender(UserGender gender)
        {
            changedUserGender = gender;
            
            Analytics.GenderEdits();
        }

        public void SetBikeType(BikeType bikeType)
        {
            if (bikeType == changedBikeType)
            {
                return;
            }
            
            // The first call only sets the bike type and updates the model; analytics count only
            // later changes to a different type.
            bool previousBikeTypeSet = changedBikeType != null;
            
            changedBikeType = bikeType;
            
            screen.SetModelBike(bikeType);
            
            if (previousBikeTypeSet)
            {
                Analytics.BikeTypeEdits();
                Analytics.BikeType(bikeType.ToString());
            }
        }

        public override void OnClose()
        {
            base.OnClose();
            SaveChanges();
        }

        private void SaveChanges()
        {
            // SaveIf gets a delegate that edits the user and returns whether anything changed; it
            // returns false when no user field was touched.
            userManager.SaveIf(u =>
            {
                bool updated = changedUserGender != null || changedUserColor != null || changedSkinColor != null ||
                               changedJerseyId != null;

                if (!updated)
                {
                    return false;
                }

                // Each field falls back to the user's current value when it was not edited;
                // colours are stored as RGB hex strings.
                u.Gender = changedUserGender ?? u.Gender;
                u.JerseyColor = changedUserColor != null ? changedUserColor.Value.ToHexRGB() : u.JerseyColor;
                u.SkinColor = changedSkinColor != null ? changedSkinColor.Value.ToHexRGB() : u.SkinColor;
                u.JerseyId = changedJerseyId ?? u.JerseyId;
                
                Analytics.Send();
                return true;
            });

            // This runs outside SaveIf, so a bike type is applied even when no user field changed.
            // Once SetBikeType has run, the type is written here even if it equals the device
            // set's current one.
            if (changedBikeType != null)
            {
                BikeDeviceSet bikeDeviceSet = deviceSetManager.BikeDeviceSet;
                
                if (bikeDeviceSet != null)
                {
                    bikeDeviceSet.BikeType = changedBikeType.Value;
                    
                    // The environment's bike weight is updated to match the new bike type.
                    Backend.Device.DeviceEnvironment.GetInstance().BikeWeight =
                        bikeDeviceSet.BikeType.BikeWeight();
                }
            }
        }
    }
}
