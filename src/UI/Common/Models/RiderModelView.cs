using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using UnityEngine;

namespace Sydenor.UI.Common.Models
{
    /// <summary>
    /// Model view of a cyclist on a bike.
    /// </summary>
    public abstract class RiderModelView : BaseModelView
    {
        private BikeType bike;

        /// <summary>
        /// Sets the whole model up at once, with the bike.
        /// </summary>
        public void Initialize(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId, BikeType bikeType)
        {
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
            base.ReloadModelTextures();
            Model.name += $" {bike}";
        }
    }
}
