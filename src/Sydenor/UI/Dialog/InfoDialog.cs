namespace Sydenor.UI.Dialog
{
    using Factories;
    using PeldaRia.UI;
    using UnityEngine;

    /// <summary>
    /// Dialog for showing information to the user. Shows a title, a description and a close button. The dialog is
    /// shown within an overlay.
    /// </summary>
    public abstract class InfoDialog : BaseDialog
    {
        private const int width = 368;
        private const int height = 190;
        private const int titleHeight = 36;
        private const int descriptionHeight = 100;

        private UILabel titleLabel;
        private UILabel descriptionLabel;

        protected abstract string GetTitleText();
        protected abstract string GetDescriptionText();

        /// <summary>
        /// Create a main button.
        /// </summary>
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.General.Get("okButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }
        
        /// <summary>
        /// Gets the size of the dialog.
        /// </summary>
        protected override Vector2 GetDialogSize()
        {
            return new Vector2(368, 190);
        }

        /// <summary>
        /// Initialization of the dialog.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize(); 

            // GetTitleText and GetDescriptionText run during Initialize, so overrides cannot use
            // state set after creation.
            titleLabel = LabelFactory.Create(transform, GetTitleText(), 19);
            titleLabel.Color = Colors.White;
            titleLabel.Size = new Vector2(368, 36);

            descriptionLabel = LabelFactory.Create(transform, GetDescriptionText());
            descriptionLabel.Color = Colors.White;
            descriptionLabel.Size = new Vector2(348, 100);

            MainButton = CreateMainButton(transform);
            // The action is read at click time, so replacing MainButtonClickAction later still
            // takes effect.
            MainButton.OnClick.AddListener(() => { MainButtonClickAction?.Invoke(); });

            // Setting Modal recolors the background through the BaseDialog setter.
            Modal = true;
            
            // The default just hides the dialog. A replacement action must call Hide itself if the
            // dialog should close.
            MainButtonClickAction = () => Hide();
        }

        /// <summary>
        /// Layout size and position of children.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);
            // Starts 36 below the top, under the 36-high title.
            descriptionLabel.Layout(0.5f, 0, 0.5f, 0, 0, 36, 0, 0);

            MainButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 10);
        }

        /// <summary>
        /// Gets or sets the title text.
        /// </summary>
        public string TitleText
        {
            get
            {
                return titleLabel.Text;
            }
            set
            {
                titleLabel.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the description text.
        /// </summary>
        public string DescriptionText
        {
            get
            {
                return descriptionLabel.Text;
            }
            set
            {
                descriptionLabel.Text = value;
            }
        }
    }
}
