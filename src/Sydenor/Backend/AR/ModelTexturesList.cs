using UnityEngine;

namespace Sydenor.Backend.AR
{
    /// <summary>
    /// Textures of a jersey for the rider and runner models; <c>null</c> ones keep the model's own texture.
    /// </summary>
    public class ModelTexturesList
    {
        /// <summary>
        /// Gets every texture whose name contains neither "helm" nor "bike". Destroyed once the
        /// jersey's bundle is unloaded.
        /// </summary>
        public Texture2D JerseyTexture;
        public Texture2D HelmTexture;
        public Texture2D BikeTexture;
    }
}
