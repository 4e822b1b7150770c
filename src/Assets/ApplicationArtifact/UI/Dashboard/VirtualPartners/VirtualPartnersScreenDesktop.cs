/*
 * Adds directional focus navigation to the desktop partners screen. It links the title's close
 * button, the sort and search controls, and the visible items of both lists. The graph is rebuilt
 * from scratch at initialisation and whenever either list changes its visible items, so the nodes
 * match what is on screen. The controls are linked to each other left and right, each list's items
 * are chained up and down, and close is the default focus.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersScreenDesktop : VirtualPartnersScreenBase
	{
		private UINavigation navigation;
		
		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewDesktop>(transform);
		}

		protected override void Initialize()
		{
			base.Initialize();

			availablePartnersList.OnVisibleItemsChanged.AddListener(UpdateNavigation);
			selectedPartnersList.OnVisibleItemsChanged.AddListener(UpdateNavigation);

			navigation = this.AddComponent<UINavigation>();
			navigation.AnimateTransition = false;

			var componentIndex = navigation.transform.GetSiblingIndex();
			navigation.transform.SetSiblingIndex(componentIndex - 1);

			UpdateNavigation();
		}

		private void UpdateNavigation()
		{
			// Clear drops the nodes from the previous build before they are all added again.
			navigation.Clear();

			var close = navigation.Add(titleView.CloseButton.ButtonComponent);
			var name = navigation.Add(availablePartnersFilter.NameSortButton.ButtonComponent);
			var time = navigation.Add(availablePartnersFilter.TimeSortButton.ButtonComponent);
			var asc = navigation.Add(availablePartnersFilter.AscendingButton.ButtonComponent);
			var desc = navigation.Add(availablePartnersFilter.DescendingButton.ButtonComponent);
			var search = navigation.Add(availablePartnersFilter.SearchButton.ButtonComponent);
			var input = navigation.Add(availablePartnersFilter.SearchInput.InputFieldComponent);

			var availableItems = new List<Node>();
			foreach (var item in availablePartnersList.VisibleItems)
			{
				var node = navigation.Add(item.SelectableComponent);
				availableItems.Add(node);
			}

			var selectedItems = new List<Node>();
			foreach (var item in selectedPartnersList.VisibleItems)
			{
				var node = navigation.Add(item.SelectableComponent);
				selectedItems.Add(node);
			}

			var availableFirst = availableItems.FirstOrDefault();
			var selectedFirst = selectedItems.FirstOrDefault();

			// Close moves down into the chosen list if it has items, and otherwise into the
			// available list. The target is null when both lists are empty.
			close.Left(input).Down(selectedFirst ?? availableFirst);
			name.Right(time).Down(availableFirst);
			time.Left(name).Right(asc).Down(availableFirst);
			asc.Left(time).Right(desc).Down(availableFirst);
			desc.Left(asc).Right(search).Down(availableFirst);
			search.Left(desc).Right(input).Down(availableFirst);
			input.Left(search).Right(close).Down(availableFirst);
			
			// Example with three available items and no chosen ones: item 0 goes up to the search
			// input and down to item 1, item 2 has no down node, and every item goes right to
			// close.
			for (int i = 0; i < availableItems.Count; i++)
			{
				var leftNode = i > 0 ? availableItems[i - 1] : input;
				var rightNode = i < availableItems.Count - 1 ? availableItems[i + 1] : null;

				var nextFirst = selectedFirst ?? close;
				
				availableItems[i].Up(leftNode).Right(nextFirst).Down(rightNode);
			}

			// The first chosen item goes up to close. Every chosen item goes left to the first
			// available item, or to the search button when the available list is empty.
			for (int i = 0; i < selectedItems.Count; i++)
			{
				var leftNode = i > 0 ? selectedItems[i - 1] : close;
				var rightNode = i < selectedItems.Count - 1 ? selectedItems[i + 1] : null;

				var nextFirst = availableFirst ?? search;

				selectedItems[i].Left(nextFirst).Up(leftNode).Right(close).Down(rightNode);
			}

			navigation.Default = close;
			// The topology is updated only after all links are set.
			navigation.UpdateTopology();
		}
	}
}
