/*
 * Portrait phone layout of the profile screen: fields span the screen width less 40 pixels,
 * centred so 20 remain on each side, and stack below the label at a fixed 96-pixel offset. The
 * continue button is anchored to the bottom-right corner with 20-pixel offsets rather than
 * following the column. It keeps the base's empty UpdateNavigation, so no focus links are wired.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.SignUp
{
    public class EditUserProfileScreenMobile : EditUserProfileScreenBase
    {
        public override ScreenOrientation Orientation => ScreenOrientation.Portrait;

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            sydenorLogo.Layout(0.5f, 0f, 0.5f, 0f, 0f, 32, 0f, 0f);

            detailsLabel.Width = Width;
            detailsLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, 96);

            userNameInput.Width = Width - 40;
            userNameInput.CenterX = CenterX;
            userNameInput.Top = detailsLabel.Bottom + 16;

            genderInputField.Width = Width - 40f;
            genderInputField.CenterX = CenterX;
            // A visible nickname error widens this gap to 48 pixels; other error gaps use 24.
            genderInputField.Top = userNameInput.Bottom + (userNameInput.ErrorLabel.Active ? 48 : 16);
            
            unitsInputField.Width = Width - 40f;
            unitsInputField.CenterX = CenterX;
            unitsInputField.Top = genderInputField.Bottom + 16;

            weightInput.Width = Width - 40;
            weightInput.CenterX = CenterX;
            weightInput.Top = unitsInputField.Bottom + 16;
            
            dateOfBirthPicker.Width = Width - 40;
            dateOfBirthPicker.CenterX = CenterX;
            dateOfBirthPicker.Top = weightInput.Bottom + (weightInput.ErrorLabel.Active ? 24 : 16);
            
            genderToggleBar.Layout(1, 0.5f, 1, 0.5f, 0f, 0, 8f, 0);
            unitsToggleBar.Layout(1, 0.5f, 1, 0.5f, 0f, 0, 8f, 0);
            countrySelectionButton.Width = Width - 40f;
            countryInput.Width = Width - 40f;
            countryInput.CenterX = CenterX;
            countryInput.Top = dateOfBirthPicker.Bottom + (dateOfBirthPicker.ErrorLabel.Active ? 24 : 16);
            countryInputArrow.Layout(1, 0.5f, 0.5f, 0.5f, 0, 0, 24+1, 0);
            
            ContinueButton.Width = Width - 40;
            // Anchored at the bottom-right with 20-pixel offsets, independent of where the column
            // ends.
            ContinueButton.Layout(1, 1, 1, 1, 0f, 0, 20, 20);

            // Header sits 64 pixels plus the logo height from the top, and the list 16 pixels less
            // further down, so they overlap at the join.
            countriesListViewHeader.Layout(0.5f, 0f, 0.5f, 0f, 0, 64 + sydenorLogo.Height);
            countriesListViewHeaderLabel.Size = countriesListViewHeader.Size;
            countriesListViewHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            countriesListView.Layout(0.5f, 0f, 0.5f, 0f, 0, 48 + sydenorLogo.Height + countriesListViewHeader.Height);
        }
    }
}
