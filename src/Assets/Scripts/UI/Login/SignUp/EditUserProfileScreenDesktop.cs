/*
 * Desktop layout of the profile screen: a fixed 335-pixel column of fields centred horizontally
 * and vertically, with the country list shown in the same place when opened. It also wires
 * directional focus between widgets through a UINavigation component. UpdateNavigation clears and
 * rebuilds the whole focus graph, either for the form or for the country cells currently visible,
 * and runs on Start, whenever the list is shown or hidden, and whenever its visible items change.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using System.Collections.Generic;
using PeldaRia.UI.ListView;

namespace Sydenor.UI.Login.SignUp
{
    public class EditUserProfileScreenDesktop : EditUserProfileScreenBase
    {
        private const int InputWidth = 335;

        protected UINavigation navigation;

        protected override void Initialize()
        {
            base.Initialize();

            // UpdateNavigation fills and clears this component on every call.
            navigation = this.AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        /// <summary>
        /// Fields stack downward with 16-pixel gaps, widened to 24 below a field whose error label
        /// is active so the label has room.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            sydenorLogo.Layout(0.5f, 0f, 0.5f, 0f, 0f, 80, 0f, 0f);

            detailsLabel.Width = Width;
            // The label's top offset comes from GetTopInset, which vertically centres the column.
            detailsLabel.Layout(0.5f, 0f, 0.5f, 0f, 0f, GetTopInset());

            userNameInput.Width = InputWidth;
            userNameInput.CenterX = CenterX;
            userNameInput.Top = detailsLabel.Bottom + 16;
            
            genderInputField.Width = InputWidth;
            genderInputField.CenterX = CenterX;
            genderInputField.Top = userNameInput.Bottom + (userNameInput.ErrorLabel.Active ? 24 : 16);
            
            unitsInputField.Width = InputWidth;
            unitsInputField.CenterX = CenterX;
            unitsInputField.Top = genderInputField.Bottom + 16;

            weightInput.Width = InputWidth;
            weightInput.CenterX = CenterX;
            weightInput.Top = unitsInputField.Bottom + 16;

            dateOfBirthPicker.Width = InputWidth;
            dateOfBirthPicker.CenterX = CenterX;
            dateOfBirthPicker.Top = weightInput.Bottom + (weightInput.ErrorLabel.Active ? 24 : 16);
            
            genderToggleBar.Layout(1, 0.5f, 1, 0.5f, 0f, 0, 8f, 0);
            unitsToggleBar.Layout(1, 0.5f, 1, 0.5f, 0f, 0, 8f, 0);

            countrySelectionButton.Width = InputWidth;
            countryInput.Width = InputWidth;
            countryInput.CenterX = CenterX;
            countryInput.Top = dateOfBirthPicker.Bottom + (dateOfBirthPicker.ErrorLabel.Active ? 24 : 16);

            ContinueButton.Width = InputWidth;
            // Same width as the inputs and right-aligned with the weight field, so it lines up
            // with the column.
            ContinueButton.Right = weightInput.Right;
            ContinueButton.Top = countryInput.Bottom + (countryInput.ErrorLabel.Active ? 24 : 16);
            countryInputArrow.Layout(1, 0.5f, 0.5f, 0.5f, 0, 0, 24+1, 0);

            // The list's offset is 5 pixels smaller than the header's plus the header height, so
            // it starts just under the header's rounded top.
            countriesListViewHeader.Layout(0.5f, 0f, 0.5f, 0f, 0, 90 + sydenorLogo.Height);
            countriesListViewHeaderLabel.Size = countriesListViewHeader.Size;
            countriesListViewHeaderLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            countriesListView.Layout(0.5f, 0f, 0.5f, 0f, 0, 85 + sydenorLogo.Height + countriesListViewHeader.Height);
        }

        /// <summary>
        /// Sums the label, five inputs and the continue button plus six 16-pixel gaps; half the
        /// remaining height is the top margin. E.g. a 900-pixel screen with 500 pixels of content
        /// gives 200.
        /// </summary>
        private float GetTopInset()
        {
            float height = detailsLabel.Height 
                + 16 + userNameInput.Height 
                + 16 + genderInputField.Height 
                + 16 + unitsInputField.Height 
                + 16 + weightInput.Height 
                + 16 + countryInput.Height 
                + 16 + ContinueButton.Height;
            return (Height - height) / 2;
        }

        protected override void UpdateNavigation()
        {
            // Rebuilt from scratch each time, so no links to hidden widgets remain.
            navigation.Clear();
            if(countriesListView.Hidden)
            {
                var nicknameNode = navigation.Add(userNameInput.InputFieldComponent);
                var genderNode = navigation.Add(genderToggleBar.SelectableComponent);
                var unitsNode = navigation.Add(unitsToggleBar.SelectableComponent);
                var weightNode = navigation.Add(weightInput.InputFieldComponent);
                var dayNode = navigation.Add(dateOfBirthPicker.DayDropdown.ButtonComponent);
                var monthNode = navigation.Add(dateOfBirthPicker.MonthDropdown.ButtonComponent);
                var yearNode = navigation.Add(dateOfBirthPicker.YearDropdown.ButtonComponent);
                var countryNode = navigation.Add(countrySelectionButton.ButtonComponent);
                var continueNode = navigation.Add(ContinueButton.ButtonComponent);
                nicknameNode.Down(genderNode);
                genderNode.Up(nicknameNode).Down(unitsNode);
                unitsNode.Up(genderNode).Down(weightNode);
                weightNode.Up(unitsNode).Down(dayNode);
                // Day, month and year form one row: left and right move among them, up goes to
                // weight and down to country; coming up from country lands on day.
                dayNode.Right(monthNode).Up(weightNode).Down(countryNode);
                monthNode.Left(dayNode).Right(yearNode).Up(weightNode).Down(countryNode);
                yearNode.Left(monthNode).Up(weightNode).Down(countryNode);
                countryNode.Up(dayNode).Down(continueNode);
                continueNode.Up(countryNode);
                navigation.Default = nicknameNode;
            }
            else
            {
                // Deselects first so focus does not stay on a form widget that is now hidden.
                navigation.Deselect();
                List<Node> nodes = new List<Node>();
                foreach(UIListViewItem cell in countriesListView.VisibleItems)
                {
                    Node node = navigation.Add(cell.SelectableComponent);
                    nodes.Add(node);
                }
                // Chains visible cells top to bottom; the first has no up link, the last no down
                // link, and the first becomes the default.
                for(var i = 0; i < nodes.Count; ++i)
                {
                    Node upperNode = i > 0 ? nodes[i-1] : null;
                    Node lowerNode = i < nodes.Count - 1 ? nodes[i+1] : null;
                    nodes[i].Up(upperNode).Down(lowerNode);
                    if(i == 0)
                    {
                        navigation.Default = nodes[i];
                    }
                }
            }
            // Called after all links are set in either branch.
            navigation.UpdateTopology();
        }
    }
}
