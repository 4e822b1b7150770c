/*
 * Extends the model view into a cyclist by adding a helmet and a bike to the character each time
 * the base rebuilds it. A BikeType of TimeTrial selects the aero helmet and the time trial bike,
 * and any other value selects the road parts. Each part gets the jersey's helmet or bike texture
 * when there is one. The bike is kept in a field so that every reload adds the matching parts.
 */
using PeldaRia.AR;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;

namespace Sydenor.UI.Common.Models
{
    /// <summary>
    /// Model view of a cyclist on a bike: a helmet, and the road or time trial bike.
    /// </summary>
    public abstract class RiderModelView : BaseModelView
    {
        private const string HelmetPath = "Models/Parts/Helmet";
        private const string AeroHelmetPath = "Models/Parts/HelmetAero";
        private const string RoadBikePath = "Models/Parts/BikeRoad";
        private const string TimeTrialBikePath = "Models/Parts/BikeTimeTrial";

        private BikeType bike;

        /// <summary>
        /// Sets the whole model up at once, with the bike.
        /// </summary>
        public void Initialize(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId, BikeType bikeType)
        {
            // The bike must be stored before the base Initialize runs, because that call reloads
            // the model and this override adds the parts at that moment.
            bike = bikeType;
            Initialize(gender, skinColor, jerseyColor, jerseyId);
        }

        public void SetBike(BikeType bikeType)
        {
            bike = bikeType;
            ReloadModelTextures();
        }

        public override void ReloadModelTextures()
        {
            // The base runs first because it replaces the character, and AddPart attaches the
            // parts to that new character.
            base.ReloadModelTextures();
            bool timeTrial = bike == BikeType.TimeTrial;
            AddPart(timeTrial ? AeroHelmetPath : HelmetPath, Textures.HelmTexture);
            AddPart(timeTrial ? TimeTrialBikePath : RoadBikePath, Textures.BikeTexture);
            // Example: a female model in jersey 3 on a time trial bike is named "Female jersey 3
            // TimeTrial".
            Model.name += $" {bike}";
        }

        protected override GameObject GetCharacterPrefab(UserGender gender)
        {
            return gender == UserGender.Female ? ARModelLoader.GetBikerFemaleTrainingPrefab() : ARModelLoader.GetBikerMaleTrainingPrefab();
        }
    }
}
