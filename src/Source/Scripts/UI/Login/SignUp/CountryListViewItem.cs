/*
 * A country list row, ViewHeight high, with a white bold name on the left and a right-arrow icon
 * on the right. SetCountryName trims the label to its text so LayoutChildren can place it by its
 * real size.
 */
using PeldaRia.UI;
using PeldaRia.UI.ListView;

using Sydenor.UI.Factories;
using UnityEngine;


namespace Sydenor.UI.Login.SignUp
{
    public class CountryListViewItem : UIListViewItem
    {
        /// <summary>
        /// Matches the 45 returned by CountriesListViewDataSource.GetItemHeight.
        /// </summary>
        public const int ViewHeight = 45;

        private UILabel countryNameLabel;
        private UIImage arrow;

        protected override void Initialize()
        {
            base.Initialize();
            countryNameLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBold);
            countryNameLabel.Color = Colors.White;
            arrow = UIRect.Create<UIImage>(transform);
            arrow.Sprite = Resources.Load<Sprite>("Images/Icons/arrow-right");
            arrow.Size = new Vector2(11, 22);
        }

        public void SetCountryName(string country)
        {
            countryNameLabel.Text = country;
            // Trimming after every text change keeps the label's size in step with the new name
            // when rows are recycled.
            countryNameLabel.TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            countryNameLabel.Layout(0, 0.5f, 0f, 0.5f, 22);
            arrow.Layout(1f, 0.5f, 1, 0.5f,0, 0, 22, 0);
        }
    }
}
