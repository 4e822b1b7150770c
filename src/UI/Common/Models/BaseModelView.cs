using Caliburn.Micro;
using PeldaRia.AR.Characters;
using PeldaRia.UI;
using Sydenor.Backend.AR;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Common.Models
{
    /// <summary>
    /// View that shows the user's 3D model (gender, skin color, jersey and its color), placed and turned by the subclass.
    /// The jersey's textures are the downloaded ones of <see cref="ARManager"/>, the model's own while not downloaded.
    /// </summary>
    public abstract class BaseModelView : UIView
    {
        private static readonly int ColorCustom = Shader.PropertyToID("_ColorCustom");

        /// <summary>
        /// Gets the model's root, a child of the view.
        /// </summary>
        protected Transform Model { get; private set; }

        public bool Initialized { get; private set; }

        private UserGender gender;
        private Color skinColor;
        private Color jerseyColor;
        private ARManager arManager;
        private GameObject character;
        private int loadedJerseyId = -1;

        public int JerseyId { get; private set; }

        /// <summary>
        /// Gets the textures of the jersey the model wears.
        /// </summary>
        protected ModelTexturesList Textures { get; private set; } = new ModelTexturesList();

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
            ApplyColors();
        }

        public void SetJersey(int jerseyId)
        {
            JerseyId = jerseyId;
            ReloadModelTextures();
        }

        public void SetJerseyColor(Color color)
        {
            jerseyColor = color;
            ApplyColors();
        }

        /// <summary>
        /// Applies the model's parts and textures again, e.g. when a jersey has been downloaded.
        /// </summary>
        public virtual void ReloadModelTextures()
        {
            UnloadTextures();
            Textures = arManager.LoadModelTextures(JerseyId, out bool isNew);
            if (isNew)
            {
                loadedJerseyId = JerseyId;
            }

            if (character != null)
            {
                Destroy(character);
            }

            character = Instantiate(GetCharacterPrefab(gender));
            character.name = "Character";
            character.transform.SetParent(Model, false);
            Model.name = $"{gender} jersey {JerseyId}";

            foreach (Renderer renderer in DressRenderers())
            {
                if (Textures.JerseyTexture != null)
                {
                    renderer.material.mainTexture = Textures.JerseyTexture;
                }
            }

            ApplyColors();
        }

        /// <summary>
        /// Adds a part (helmet, bike) to the model, with its texture of the jersey when there is one.
        /// </summary>
        protected void AddPart(string prefabPath, Texture2D texture)
        {
            var part = Instantiate(Resources.Load<GameObject>(prefabPath));
            part.name = System.IO.Path.GetFileName(prefabPath);
            part.transform.SetParent(character.transform, false);
            if (texture == null)
            {
                return;
            }

            foreach (Renderer renderer in part.GetComponentsInChildren<Renderer>())
            {
                renderer.material.mainTexture = texture;
            }
        }

        protected abstract GameObject GetCharacterPrefab(UserGender gender);

        protected abstract int GetModelSize();

        protected abstract Vector3 GetModelPosition();

        protected abstract Quaternion GetModelRotation();

        protected override void Initialize()
        {
            base.Initialize();
            arManager = IoC.Get<ARManager>();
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

        private void OnDestroy()
        {
            UnloadTextures();
        }

        // The jersey's renderers: those the model's skeleton names, else all of the character's own.
        private Renderer[] DressRenderers()
        {
            var skeleton = character.GetComponent<CharacterMainSkeleton>();
            return skeleton != null ? skeleton.dressRenderer : character.GetComponents<Renderer>();
        }

        private void ApplyColors()
        {
            if (character == null)
            {
                return;
            }

            foreach (Renderer renderer in DressRenderers())
            {
                renderer.material.SetColor(ColorCustom, jerseyColor);
            }

            var skeleton = character.GetComponent<CharacterMainSkeleton>();
            foreach (Renderer renderer in skeleton != null ? skeleton.bodyRenderer : new Renderer[0])
            {
                renderer.material.SetColor(ColorCustom, skinColor);
            }
        }

        private void UnloadTextures()
        {
            if (loadedJerseyId == -1)
            {
                return;
            }

            arManager.UnloadModelTextures(loadedJerseyId);
            loadedJerseyId = -1;
        }
    }
}
