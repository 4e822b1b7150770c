/*
 * Shows a sprite built from MediaCache bytes for the URL in Url. Assigning a new URL reads the
 * cache at once. A MediaCache.ItemRefreshed subscription, made in Initialize and removed in
 * OnDestroy, swaps in fresh bytes for the same URL. IsLoaded and Loaded follow each successful
 * decode.
 */
using System;
using Sydenor.Backend.Http;
using PeldaRia.Utils;
using PeldaRia.UI;

namespace Sydenor.UI.Common
{
    public class UICachedImageView : UIImageView
    {
        private string url;
        public string Url
        {
            get { return url; }
            set
            {
                // Re-assigning the same URL does nothing, so there is no reload and no Loaded
                // callback.
                if (url == value)
                    return;
                url = value;
                ReloadUrl();
            }
        }

        public bool IsLoaded { get; private set; }

        public Action Loaded;

        protected override void Initialize()
        {
            base.Initialize();
            IsLoaded = false;
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }

        protected override void OnDestroy()
        {
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
            base.OnDestroy();
        }

        private void LoadUrlData(byte[] data)
        {
            // Only textures with a negative instance ID are destroyed, as textures created at
            // runtime have. Loaded assets are therefore left alone.
            if (Sprite != null && Sprite.texture != null && Sprite.texture.GetInstanceID() < 0)
            {
                UnityEngine.Object.Destroy(Sprite.texture);
            }

            var image = UIUtils.CreateSprite(data);
            // When the bytes do not decode, Sprite and IsLoaded keep their current values.
            if(image == null)
                return;

            Sprite = image;
            IsLoaded = true;
            Loaded?.Invoke();
        }

        private void ReloadUrl()
        {
            IsLoaded = false;
            // A null or empty URL only clears IsLoaded and keeps the sprite already shown.
            if (string.IsNullOrEmpty(url))
                return;

            var data = MediaCache.Get(Url);
            LoadUrlData(data);
        }

        private void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            if (e.Url != Url)
                return;

            LoadUrlData(e.Data);
        }
    }
}
