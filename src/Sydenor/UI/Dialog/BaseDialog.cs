namespace Sydenor.UI.Dialog
{
    using Caliburn.Micro;
    using Common;
    using Backend.Device;
    using PeldaRia.UI;
    using PeldaRia.UI.Events;
    using System;
    using UnityEngine;

    /// <summary>
    /// Base class for dialogs.
    /// </summary>
    public abstract class BaseDialog : UIView, IEscapeHandler
    {
        /// <summary>
        /// Gets the default dialog width.
        /// </summary>
        protected const int DialogWidth = 368;

        /// <summary>
        /// Gets the default dialog height.
        /// </summary>
        protected const int DialogHeight = 95;
        
        private bool modal;

        protected IDeviceEnvironment EnvironmentSettings;
        
        /// <summary>
        /// Gets or sets the action to run when the main button is clicked.
        /// </summary>
        public Action MainButtonClickAction { get; set; }

        /// <summary>
        /// Create the main button.
        /// </summary>
        protected abstract UIButton CreateMainButton(Transform parent);

        /// <summary>
        /// Gets the main button view.
        /// </summary>
        public UIButton MainButton;

        /// <summary>
        /// If the dialog is modal. Modal dialog covers the whole screen and disables all other interactions.
        /// </summary>
        public bool Modal
        {
            get
            {
                return modal;
            }
            set
            {
                modal = value;
                // Recolors immediately, so toggling Modal after Initialize takes effect.
                SetDialogBackground();
            }
        }

        public bool BlockEscape { get; protected set; } = false;

        protected override void Awake()
        {
            base.Awake();
            // Resolved in Awake, so it is available before Initialize in this class and in
            // subclasses.
            EnvironmentSettings = IoC.Get<IDeviceEnvironment>();
        }

        /// <summary>
        /// Initialize the dialog.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            
            SetCornerRadius(16);
            // Size comes from the virtual GetDialogSize so subclasses can override it before
            // anything is laid out.
            Size = GetDialogSize();
            
            SetDialogBackground();
        }

        private void SetDialogBackground()
        {
            // DialogsView paints its own Black90 backdrop while any modal dialog is shown. Modal
            // dialogs themselves get White15.
            BackgroundColor = Modal ? Colors.White15 : Colors.Black70;
        }

        /// <summary>
        /// Hide and destroy the dialog.
        /// </summary>
        public void Hide()
        {
            // Unity destroys at the end of the frame. Until then the dialog is still a child of
            // DialogsView and is still counted.
            Destroy(gameObject);
        }

        protected virtual Vector2 GetDialogSize()
        {
            return new Vector2(DialogWidth, DialogHeight);
        }

        /// <summary>
        /// Checks whether the dialog is on top - is not covered by other screens or dialogs.
        /// </summary>
        protected bool IsOnTop()
        {
            // A dialog with no UIScreen above it counts as on top.
            var screen = GetComponentInParent<UIScreen>();
            if (null != screen && !screen.IsOnTop)
                return false;
            
            return true;
        }

        /// <summary>
        /// Handles the KEYUP Escape keyboard event. By default executes the Cancel action and hides the dialog.
        /// </summary>
        public virtual void OnEscape()
        {
            // Ignores Escape while another screen covers this dialog.
            if (!IsOnTop())
                return;
            
            // Hide comes first. Destruction is deferred, so the action below still runs on a live
            // object.
            this.Hide();

            MainButtonClickAction?.Invoke();
        }
    }
}
