/*
 * Builds one reading tile of fixed width: an attribute icon at the top, a large value below it,
 * and a smaller unit line beneath that, both texts with a drop shadow. The parent picks the icon
 * with SetAttribute, writes text with UpdateValue, and can change the value's font size through
 * ValueHeight. The parent then calls TrimSize, which reads the label heights that the layout pass
 * set.
 */
using Sydenor.UI.Device;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
    public class MainValueView : UIRect
    {
        const string PowerIconPath = "Images/Workouts/Icons/icon-power";
        const string HeartRateIconPath = "Images/Workouts/Icons/icon-hr";
        const string CadenceIconPath = "Images/Workouts/Icons/icon-cadence";

        const float IconSize = 26.5f;
        const int IconSpacing = 8;
        
        /// <summary>
        /// Shared with MainTrainingValuesView, which multiplies it by the tile count.
        /// </summary>
        public const int ViewWidth = 144;

        UILabel valueLabel;
        UILabel unitLabel;
        UIImage valueIcon;

        /// <summary>
        /// Font size and value-label height. The setter truncates to int for the font, then lays
        /// out at once, so a following TrimSize already sees the new height.
        /// </summary>
        public float ValueHeight
        {
            get => valueSize;
            set
            {
                valueSize = value;
                valueLabel.FontSize = (int)value;
                NeedsLayoutChildren = true;
                LayoutChildrenIfNeeded();
            }
        }

        /// <summary>
        /// Starts at 56 to match the font size given to valueLabel in Initialize.
        /// </summary>
        float valueSize = 56;

        protected override void Initialize()
        {
            base.Initialize();
            
            valueLabel = Factories.LabelFactory.Create(transform, 56, Fonts.Workouts.Roboto700);
            valueLabel.name = "valueLabel";
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            valueLabel.Color = Colors.Workouts.White;
            CreateShadow(valueLabel);
            
            unitLabel = Factories.LabelFactory.Create(transform, 20, Fonts.Workouts.Roboto500);
            unitLabel.name = "unitLabel";
            unitLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            unitLabel.Color = Colors.Workouts.Light;
            CreateShadow(unitLabel);
            
            valueIcon = UIRect.Create<UIImage>(transform);
            valueIcon.Size = new Vector2(IconSize, IconSize);
        }
        
        void CreateShadow(UILabel label)
        {
            // Offset one unit left and two down, in black, under white text.
            var shadow = label.AddComponent<Shadow>();
            shadow.effectColor = Colors.Workouts.Black;
            shadow.effectDistance = new Vector2(-1, -2);
        }

        /// <summary>
        /// Any other attribute leaves the icon without a sprite.
        /// </summary>
        public void SetAttribute(UiSydenorAttribute attribute)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.Power:
                    valueIcon.Sprite = Resources.Load<Sprite>(PowerIconPath);
                    break;
                case UiSydenorAttribute.HeartRate:
                    valueIcon.Sprite = Resources.Load<Sprite>(HeartRateIconPath);
                    break;
                case UiSydenorAttribute.Cadence:
                    valueIcon.Sprite = Resources.Load<Sprite>(CadenceIconPath);
                    break;
            }
        }

        public void UpdateValue(string value, string unit)
        {
            valueLabel.Text = value;
            unitLabel.Text = unit;
        }

        public void TrimSize()
        {
            Width = ViewWidth;
            // Adds up the stacked parts. After a layout with ValueHeight 64 it gives 26.5 + 8 + 64
            // + 24 = 122.5.
            Height = valueIcon.Height + IconSpacing + valueLabel.Height + unitLabel.Height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The icon is centred on the fixed tile width, not on the current Width.
            valueIcon.CenterX = ViewWidth * 0.5f;
            // Both labels span the full tile width, so each line is placed under the one above by
            // its Top.
            valueLabel.Size = new Vector2(ViewWidth, ValueHeight);
            valueLabel.Top = valueIcon.Bottom + IconSpacing;
            unitLabel.Size = new Vector2(ViewWidth, 24);
            unitLabel.Top = valueLabel.Bottom;
        }
    }
}
