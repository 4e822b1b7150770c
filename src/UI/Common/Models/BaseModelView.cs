using PeldaRia.UI;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Common.Models
{
    /// <summary>
    /// View that shows the user's 3D model (gender, skin color, jersey and its color), placed and turned by the subclass.
    /// </summary>
    public abstract class BaseModelView : UIView
    {
        /// <summary>
        /// Gets the model's root, a child of the view.
        /// </summary>
        protected Transform Model { get; private set; }

        public bool Initialized { get; private set; }

        private UserGender gender;
        private Color skinColor;
        private Color jerseyColor;

        public int JerseyId { get; private set; }

        /// <summary>
        /// Sets the whole model up at once.
        /// </summary>
        public void Initialize(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId)
        {
            this.gender = gender;
            this.skinColor = skinColor;
            this.jerseyColor = jerseyColor;
            JerseyId = jerseyId;
            Initialized = true;
            ReloadModelTextures();
        }

        public void SetGender(UserGender gender)
        {
            this.gender = gender;
            ReloadModelTextures();
        }

        public void SetSkinColor(Color color)
        {
            skinColor = color;
        }

        public void SetJersey(int jerseyId)
        {
            JerseyId = jerseyId;
            ReloadModelTextures();
        }

        public void SetJerseyColor(Color color)
        {
            jerseyColor = color;
        }

        /// <summary>
        /// Applies the model's parts and textures again, e.g. when a jersey has been downloaded.
        /// </summary>
        public virtual void ReloadModelTextures()
        {
            Model.name = $"{gender} jersey {JerseyId}";
        }

        protected abstract int GetModelSize();

        protected abstract Vector3 GetModelPosition();

        protected abstract Quaternion GetModelRotation();

        protected override void Initialize()
        {
            base.Initialize();
            Model = new GameObject("Model").transform;
            Model.SetParent(transform, false);
        }

        protected override void Update()
        {
            base.Update();
            Model.localPosition = GetModelPosition();
            Model.localRotation = GetModelRotation();
            Model.localScale = Vector3.one * GetModelSize();
        }
    }
}
