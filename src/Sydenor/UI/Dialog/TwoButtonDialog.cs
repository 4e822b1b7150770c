namespace Sydenor.UI.Dialog
{
    using Factories;
    using PeldaRia.UI;
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Dialog for showing information to the user with a text message and with two buttons. Shows a title and a text.
    /// The dialog should be launched within an overlay.
    /// </summary>
    public abstract class TwoButtonDialog : BaseDialog
    {
        private const int titleHeight = 36;

        /// <summary>
        /// Gets the dialog title label.
        /// </summary>
        protected UILabel dialogTitleLabel;

        /// <summary>
        /// Gets the right button view.
        /// </summary>
        public UIButton RightButton;

        /// <summary>
        /// Gets or sets what action to execute when the right button is pressed.
        /// </summary>
        public Action RightButtonClickAction { get; set; }

        /// <summary>
        /// Creates the right button.
        /// </summary>
        protected abstract UIButton CreateRightButton(Transform parent);

        /// <summary>
        /// Gets the dialog title.
        /// </summary>
        protected abstract string GetDialogTitle();

        /// <summary>
        /// Initializes the view.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            dialogTitleLabel = LabelFactory.Create(transform, GetDialogTitle());
            dialogTitleLabel.name = "dialogTitleLabel";
            dialogTitleLabel.Color = Colors.White;
            // GetDialogTitleSize reads Width, which is valid here because base.Initialize has
            // already set Size.
            dialogTitleLabel.Size = GetDialogTitleSize();
            
            MainButton = CreateMainButton(transform);
            // CreateMainButton may return null to leave that button out. Layout handles every
            // combination.
            if (null != MainButton)
            {
                MainButton.name = "MainButton";

                MainButton.OnClick.AddListener(() =>
                {
                    // Clicks are ignored while another screen covers this dialog.
                    if (!IsOnTop())
                        return;

                    // Hide before the action. Destruction is deferred, so the action may safely
                    // open another dialog.
                    Hide();
                    MainButtonClickAction?.Invoke();
                });
            }

            RightButton = CreateRightButton(transform);
            if (null != RightButton)
            {
                RightButton.name = "RightButton";

                RightButton.OnClick.AddListener(() =>
                {
                    if (!IsOnTop())
                        return;

                    Hide();
                    RightButtonClickAction?.Invoke();
                });
            }
        }

        /// <summary>
        /// At the frame.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Keyboard and gamepad focus goes to the main button only when this dialog is on top.
            if (IsOnTop() && null != MainButton)
                MainButton.ButtonComponent.Select();
        }

        /// <summary>
        /// Gets the size of the dialog title.
        /// </summary>
        protected virtual Vector2 GetDialogTitleSize()
        {
            return new Vector2(Width, titleHeight);
        }

        /// <summary>
        /// Layout the children.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            dialogTitleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            // If neither button exists, only the title is laid out.
            if (null != MainButton && null != RightButton)
            {
                MainButton.Layout(0.5f, 1, 1, 1, 0, 0, 10, 15);
                RightButton.Layout(0.5f, 1, 0, 1, 10, 0, 0, 15);
            }
            else if (null != MainButton)
            {
                MainButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 15);
            }
            else if (null != RightButton)
            {
                RightButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 15);
            }
        }
    }
}
