/*
 * Base for rider-style lane objects. Awake adds and initialises an ARAvatarSetup and caches the
 * animator, two rider shaders and a property block. Start calls the subclass's SetupModels and
 * moves the whole hierarchy to layer 9. Each Update lowers the object by the route's camera
 * height, runs the lane update, then pushes the route's spherical-harmonics lighting for the
 * current frame to every avatar renderer.
 */
using PeldaRia.Utils;
using UnityEngine;

namespace PeldaRia.AR.Objects
{
    public abstract class BaseRenderer : ARLaneObject
    {
        public struct ShaderID
        {
            public static int mainTex = Shader.PropertyToID("_MainTex");
            public static int opacity = Shader.PropertyToID("_Opacity");
            public static int colorCustom = Shader.PropertyToID("_ColorCustom");
        }

        public bool Male { get; protected set; }
        public Texture2D JerseyTexture { get; set; }
        public Color ColorSkin { get; set; }
        public Color ColorUser { get; set; }
        /// <summary>
        /// OnPause fires only when the value changes. Since paused starts true, setting it to true
        /// first does nothing.
        /// </summary>
        public bool Paused { 
            get { return paused; }
            set {
                if(value != paused) {
                    paused = value;
                    OnPause(paused);
                }
            }
        }

        protected ARAvatarSetup avatarSetup;
        protected Animator animator;
        protected Shader shaderNormal;
        protected Shader shaderAplha;
        protected MaterialPropertyBlock materialPropertyBlock;

        protected override void Awake()
        {
            base.Awake();
            avatarSetup = gameObject.AddComponent<ARAvatarSetup>();     
            avatarSetup.Init();
            animator = GetComponent<Animator>();
            shaderAplha = Shader.Find("Sydenor/RiderShaderOneAlpha");
            shaderNormal = Shader.Find("Sydenor/RiderShaderOne");
            materialPropertyBlock = new MaterialPropertyBlock();
        }

        public void Initialize(bool male)
        {
            Male = male;
        }

        protected virtual void Start()
        {
            SetupModels();
            SetLayerRecursively(gameObject, 9);
        }

        protected override void Update()
        {
            // Set before base.Update so this frame's placement uses it. It drops the object by the
            // camera's height so it sits at ground level.
            PositionOffset = new Vector3(0f, -route.CameraHeight, 0f);
            base.Update();
            UpdateAmbientLighting();
        }

        protected abstract void SetupModels();

        /// <summary>
        /// Applies the jersey texture, the user colour to the jersey and the skin colour to the
        /// body, all through the _ColorCustom property.
        /// </summary>
        protected virtual void InitMaterials() 
        {
            avatarSetup.SetTextureJersey(ShaderID.mainTex, JerseyTexture);
            avatarSetup.SetJerseyColor( ShaderID.colorCustom, ColorUser);
 	        avatarSetup.SetBodyColor( ShaderID.colorCustom, ColorSkin);
        }

        private bool paused = true;

        protected virtual void OnPause(bool paused) {

        }

        /// <summary>
        /// Recurses through every descendant so the whole hierarchy gets the same layer.
        /// </summary>
        protected void SetLayerRecursively(GameObject obj, int layer)
        {
            obj.layer = layer;

            foreach (Transform child in obj.transform)
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }

        /// <summary>
        /// Truncates the current frame to an index into the route's lighting. It skips the update
        /// when lighting is absent or the frame is past its end, so renderers keep their last
        /// block.
        /// </summary>
        private void UpdateAmbientLighting() {
            int f = (int)frame;
            if( Route.SphericalHarmonics != null && f < Route.SphericalHarmonics.Length ) {
                SHUtils.SetSHCoefficientsToPropertyBlock(Route.SphericalHarmonics[f], materialPropertyBlock, RenderSettings.ambientIntensity);

                for( int i = 0; i < avatarSetup.AllRenderers.Count; i++ ) {
                    avatarSetup.AllRenderers[i].SetPropertyBlock(materialPropertyBlock);
                }
            }
        }
    }
}
