/*
 * Common base for dialogs: a rounded view sized by GetDialogSize whose background color reflects
 * Modal, and which destroys its own game object on Hide. Escape closes the dialog and then runs
 * MainButtonClickAction, but only when its enclosing screen is on top.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Device;
using PeldaRia.UI;
using PeldaRia.UI.Events;
using Sydenor.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public abstract class BaseDialog : UIView, IEscapeHandler
    {
        protected const int DialogWidth = 368;
        protected const int DialogHeight = 95;
        private bool modal;

        protected IDeviceEnvironment EnvironmentSettings;
        public UIButton MainButton;

        public Action MainButtonClickAction { get; set; }

        public bool Modal
        {
            get => modal;
            set
            {
                modal = value;
                // Reapplies the background right away, so changing Modal after Initialize takes
                // effect.
                SetDialogBackground();
            }
        }

        public bool BlockEscape { get; protected set; } = false;

        protected override void Awake()
        {
            base.Awake();
            EnvironmentSettings = IoC.Get<IDeviceEnvironment>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);
            Size = GetDialogSize();
            SetDialogBackground();
        }

        private void SetDialogBackground()
        {
            BackgroundColor = Modal ? Colors.White15 : Colors.Black70;
        }

        public void Hide()
        {
            Destroy(gameObject);
        }

        protected virtual Vector2 GetDialogSize()
        {
            return new Vector2(DialogWidth, DialogHeight);
        }
        
        protected abstract UIButton CreateMainButton(Transform parent);

        /// <summary>
        /// Returns true when there is no enclosing UIScreen; it returns false only when a screen
        /// exists and reports that it is not on top.
        /// </summary>
        protected bool IsOnTop()
        {
            var screen = GetComponentInParent<UIScreen>();
            if (screen != null && screen.IsOnTop == false)
            {
                return false;
            }

            return true;
        }

        public virtual void OnEscape()
        {
            if (!IsOnTop())
            {
                return;
            }
            // Unity defers Destroy to the end of the frame, so the action still runs on this
            // instance after Hide.
            Hide();
            MainButtonClickAction?.Invoke();
        }
    }
}
