/*
 * List row showing one trainer name in bold white on the left and a green Select button on the
 * right, both vertically centered, with a fixed height of 45. Pressing the button calls the row's
 * own OnPointerClick with null event data, so it acts like tapping the row.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Device.ClassicTrainers
{
    public class TrainerView : UIListViewItem
    {
        public const int ViewHeight = 45;

        public UILabel TrainerNameLabel;

        private UIButton selectButton;

        protected override void Initialize()
        {
            base.Initialize();

            TrainerNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            TrainerNameLabel.Color = Colors.White;

            selectButton = ButtonFactory.CreateGreen(transform, I18n.General.Get("selectButton").ToUpper());
            selectButton.Width = 73;
            selectButton.MinWidth = 73;
            selectButton.MaxWidth = 150;
            selectButton.SetPreferredWidth();
            selectButton.OnClick.AddListener(() => OnPointerClick(null));
        }

        public void SetTrainerName(string trainerName)
        {
            TrainerNameLabel.Text = trainerName;
            // Trims the label to the new text so the next layout places it at its new size.
            TrainerNameLabel.TrimSize();
        }


        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            TrainerNameLabel.Layout(0, 0.5f, 0, 0.5f, 22, 0, 0, 0);
            selectButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 22, 0);
        }
    }
}
