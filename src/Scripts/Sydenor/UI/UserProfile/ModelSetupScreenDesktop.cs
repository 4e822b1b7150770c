/*
 * Desktop model setup screen: it picks the desktop title view and a rider or runner model view
 * from the current sport profile. It also builds a directional focus graph in a UINavigation
 * component. The graph links the close button, the gender, color and skin pickers, every visible
 * jersey button and the optional bike toggle. The graph is rebuilt from scratch once at
 * initialization and again each time the jersey list's visible items change.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Common.Models;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile
{
	public class ModelSetupScreenDesktop : ModelSetupScreenBase
	{
		protected UINavigation Navigation;


		protected override void Initialize()
		{
			base.Initialize();
			jerseyListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
			this.ModelView.Size = new Vector2(250, 520);

			Navigation = this.AddComponent<UINavigation>();
			Navigation.PositionZ = DefaultZ;

			// Navigation must already be assigned here, because UpdateNavigation clears and
			// refills it.
			UpdateNavigation();
		}

		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewDesktop>(this.transform);
		}

		protected override BaseModelView CreateModelView()
		{
			if (Controller.CurrentSportProfile == SportProfile.Cycling) {
				return UIRect.Create<UserProfileRiderModelViewDesktop>(this.transform);
			} else {
				return UIRect.Create<UserProfileRunnerModelViewDesktop>(this.transform);
			}
		}


		protected void UpdateNavigation()
		{
			// Clearing first lets every rebuild start empty; GetNodes then adds the fixed controls
			// back once.
			Navigation.Clear();

			var (closeButton, genderSelector, colorSelector, skinSelector, bikeSelector) = GetNodes();

			List<Node> nodes = new List<Node>();

			// Jersey buttons that are not hidden become nodes in row-major order, with each list
			// item treated as one row of the grid.
			foreach (JerseyListViewItem item in this.jerseyListView.VisibleItems) {
				for (int i = 0; i < item.Count; i++) {
					var jerseyButton = item.Get(i);

					if (jerseyButton.Hidden == false) {
						nodes.Add(Navigation.Add(jerseyButton.GetComponent<Button>()));
					}
				}
			}

            // Both are null when no jersey button is visible, and the ?? fallbacks below then
            // route around the grid.
            var jerseyFirst = nodes.FirstOrDefault();
            var jerseyLast = nodes.LastOrDefault();
			
			// The close button ends the top row: left goes to the skin picker and right wraps to
			// the gender picker.
			closeButton.Left(skinSelector)
					   .Right(genderSelector)
					   .Down(bikeSelector ?? skinSelector)
					   .Up(bikeSelector ?? jerseyLast);

			genderSelector.Right(colorSelector)
						  .Down(jerseyFirst)
						  .Up(closeButton)
						  .Left(closeButton);

			colorSelector.Left(genderSelector)
						 .Right(skinSelector)
						 .Down(jerseyFirst)
						 .Up(closeButton);

			skinSelector.Left(colorSelector)
						.Right(closeButton)
						.Down(jerseyFirst)
						.Up(closeButton);

			// The bike toggle is optional, so ?. skips this wiring when GetNodes returned null for
			// it.
			bikeSelector?.Left(jerseyLast ?? skinSelector)
						  .Right(closeButton)
						  .Up(jerseyLast ?? skinSelector)
						  .Down(closeButton);

			var columns = jerseyListView.GetColumnCount();
			var rows = jerseyListView.VisibleItems.Length;

			// Index i maps to row i / columns and column i % columns. With 3 columns, node 4 is
			// row 1, column 1: left is node 3, up is node 1, and right is node 5 if it exists.
			// Otherwise right goes to the bike toggle, which also takes right from the last
			// column.
			for (int i = 0; i < nodes.Count; i++) {
				var y = i / columns;
				var x = i % columns;
				var leftNode = x > 0 ? nodes[i - 1] : null;
				var rightNode = x < columns - 1 && (i + 1) < nodes.Count ? nodes[i + 1] : bikeSelector;

				// Top-row jerseys go up to the gender picker.
				var upNode = y > 0 ? nodes[i - columns] : genderSelector;
				// Below a short final row, a missing cell falls back to the last jersey; the last
				// row goes down to the bike toggle, which may be null.
				var downNode = y < rows - 1 ? ((i + columns) < nodes.Count ? nodes[i + columns] : jerseyLast) : bikeSelector;

				nodes[i].Left(leftNode).Up(upNode).Right(rightNode).Down(downNode);
			}

			Navigation.Default = closeButton;

			// Runs after every link is set, so the topology is built from the finished graph.
			Navigation.UpdateTopology();
		}


		/// <summary>
		/// Registers the fixed controls with Navigation and returns their nodes, giving null for
		/// the bike node when bikeToggleBar does not exist.
		/// </summary>
		private (Node, Node, Node, Node, Node) GetNodes()
		{
			var closeButton = Navigation.Add(titleView.CloseButton.ButtonComponent);

			var genderSelector = Navigation.Add(genderPicker.Item.ButtonComponent);
			var colorSelector = Navigation.Add(colorPicker.Item.ButtonComponent);
			var skinSelector = Navigation.Add(skinColorPicker.Item.ButtonComponent);
			var bikeSelector = bikeToggleBar != null ? Navigation.Add(bikeToggleBar.SelectableComponent) : null;

			return (closeButton, genderSelector, colorSelector, skinSelector, bikeSelector);
		}
	}
}
