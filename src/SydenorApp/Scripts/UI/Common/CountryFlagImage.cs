using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common
{
    /// <summary>
    /// Image of a country's flag, by its ISO 3166 code.
    /// </summary>
    public class CountryFlagImage : UIRawImage
    {
        private const string FlagsPathFormat = "Images/Flags/{0}";

        private string countryCode;

        /// <summary>
        /// Gets or sets the country code; no flag when empty.
        /// </summary>
        public string CountryCode
        {
            get { return countryCode; }
            set
            {
                countryCode = value;
                Texture = LoadTexture(value);
            }
        }

        /// <summary>
        /// Creates a sprite of the country's flag, null when the code is empty or has no flag.
        /// </summary>
        public static Sprite CreateSprite(string countryCode)
        {
            var texture = LoadTexture(countryCode) as Texture2D;
            if (texture == null)
                return null;

            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        private static Texture LoadTexture(string countryCode)
        {
            if (string.IsNullOrEmpty(countryCode))
                return null;

            return Resources.Load<Texture2D>(string.Format(FlagsPathFormat, countryCode.ToLowerInvariant()));
        }
    }
}
