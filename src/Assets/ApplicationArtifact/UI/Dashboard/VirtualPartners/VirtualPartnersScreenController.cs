/*
 * Drives the screen where a user picks virtual partners for the route in SelectedRouteId. It uses
 * two list controllers: one for available partners, which pages, searches and sorts, and one for
 * partners already chosen. Clicking moves an item between the two, and every change saves the
 * whole chosen list through the RouteManager taken from IoC. Each load fetches a page from the
 * backend, drops partners without a positive power per kilogram, and marks the items found in the
 * saved choice. Both list controller properties and RouteDashboardController must be set before
 * any click, load or close reaches them.
 */
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.UI.Common.Screens;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersScreenController : BaseScreenController
	{
		private VirtualPartnersListViewController availablePartnersController;
		private VirtualPartnersListViewController selectedPartnersController;

		private VirtualPartnersScreenBase view;

		private VirtualPartnerOrderType orderType = VirtualPartnerOrderType.Time;
		private VirtualPartnerOrder order;

		private RouteManager routeManager;

		public RouteDashboardViewController RouteDashboardController { get; set; }
		public int SelectedRouteId { get; set; }

		/// <summary>
		/// Setting this makes the list page through LoadVirtualPartners(int) and toggle selection
		/// on click. IndicateSelected is on, so chosen partners show as selected in the available
		/// list.
		/// </summary>
		public VirtualPartnersListViewController AvailableVirtualPartnersController
		{
			get => availablePartnersController;
			set
			{
				availablePartnersController = value;
				availablePartnersController.IndicateSelected = true;
				availablePartnersController.UpdatedList = true;
				availablePartnersController.LoadPageAction = LoadVirtualPartners;
				availablePartnersController.VirtualPartnerSelectionChanged = AvailablePartnersItemClicked;
			}
		}
		/// <summary>
		/// The chosen list only removes items on click. It gets no LoadPageAction, so it does not
		/// page.
		/// </summary>
		public VirtualPartnersListViewController SelectedVirtualPartnersController
		{
			get => selectedPartnersController;
			set
			{
				selectedPartnersController = value;
				selectedPartnersController.IndicateSelected = false;
				selectedPartnersController.VirtualPartnerSelectionChanged = SelectedPartnersItemClicked;
			}
		}

        protected override void Awake()
        {
			base.Awake();
            SetCrashHandlerScreenName("parters_selection");
            routeManager = Caliburn.Micro.IoC.Get<RouteManager>();
			view = GetComponent<VirtualPartnersScreenBase>();
        }
        /// <summary>
        /// The item's Selected flag decides whether a click adds or removes it.
        /// SelectVirtualPartner, DeselectVirtualPartner and the loader keep that flag set.
        /// </summary>
        public void AvailablePartnersItemClicked(VirtualPartnerData vp)
		{
			if (vp.Selected)
			{
				DeselectVirtualPartner(vp);
			}
			else
			{
				SelectVirtualPartner(vp);
            }
        }

		public void SelectedPartnersItemClicked(VirtualPartnerData vp)
		{
			DeselectVirtualPartner(vp);
		}

		/// <summary>
		/// Removes the partner from the chosen list and clears its mark in the available list. It
		/// then saves the chosen list as it now stands, so storage matches what is shown.
		/// </summary>
		private void DeselectVirtualPartner(VirtualPartnerData vp)
		{
			selectedPartnersController.RemoveItem(vp);
			availablePartnersController.SetItemSelected(vp, false);

			routeManager.SaveChosenVirtualPartners(SelectedRouteId, selectedPartnersController.Data);
		}

		private void SelectVirtualPartner(VirtualPartnerData vp)
		{
			selectedPartnersController.AddItem(vp);
			availablePartnersController.SetItemSelected(vp, true);

			routeManager.SaveChosenVirtualPartners(SelectedRouteId, selectedPartnersController.Data);
		}

		public void Search(string userName)
		{
			LoadVirtualPartners(0, true, userName);
		}

		/// <summary>
		/// Changing the sort reloads from page 0 as a new search and passes no user name, so the
		/// filter's UserName is null.
		/// </summary>
		public void SetOrderType(VirtualPartnerOrderType orderType)
		{
			this.orderType = orderType;
			LoadVirtualPartners(0, true);
		}

		public void SetOrder(VirtualPartnerOrder order)
		{
			this.order = order;
			LoadVirtualPartners(0, true);
		}

		public override void OnClose()
		{
			base.OnClose();
			routeManager.SaveChosenVirtualPartners(SelectedRouteId, selectedPartnersController.Data);
			RouteDashboardController.RefreshVirtualPartnersAndLiveRidersCount();
		}

		/// <summary>
		/// This is the paging entry used by the available list. It passes newSearch as false, while
		/// Search and the sort setters start at page 0 with true.
		/// </summary>
		private void LoadVirtualPartners(int page)
		{
			LoadVirtualPartners(page, false, string.Empty);
		}

		private async void LoadVirtualPartners(int page, bool newSearch, string userName = null)
		{
			view.SetWaitingIndicator(true);

			var filter = new VirtualPartnerFilter
			{
				UserName = userName,
				SortUserName = GetNameOrder(),
				SortDuration = GetTimeOrder(),
			};

			int itemsPerPage = 100;
			// The offset is the page number times 100; for example, page 2 asks for items from 200
			// onwards.
			var virtualPartners = await RouteManager.GetVirtualPartners(SelectedRouteId, filter, itemsPerPage, page * itemsPerPage);
			// The screen may be destroyed while awaiting the backend. Returning here keeps the
			// code away from its torn-down view and lists.
			if (IsDestroyed)
			{
				return;
			}

			if (virtualPartners == null)
			{
				virtualPartners = new VirtualPartnerData[0];
			}

			// This records the count before the power filter runs, so it reflects how many items
			// the backend returned for this page.
			availablePartnersController.LastLoadedCount = virtualPartners.Count;

			virtualPartners = FilterPrivateProfiles(virtualPartners);

			// The saved choice is reloaded on every page load, filtered the same way and saved
			// back. Stored partners without power data are therefore dropped from storage.
			var chosenVPs = routeManager.LoadChosenVirtualPartners(SelectedRouteId);
			if (chosenVPs != null && chosenVPs.Count > 0)
			{
				chosenVPs = FilterPrivateProfiles(chosenVPs);
				routeManager.SaveChosenVirtualPartners(SelectedRouteId, chosenVPs.ToList());

				// An available item is marked selected when any saved partner has the same
				// ActivityId, and unmarked otherwise.
				foreach (var vp in virtualPartners)
				{
					vp.Selected = chosenVPs.Any(f => f.ActivityId == vp.ActivityId);
				}

				foreach (var vp in chosenVPs)
				{
					vp.Selected = true;
				}

				selectedPartnersController.AddItems(chosenVPs, true);
			}

			availablePartnersController.AddItems(virtualPartners, newSearch);

			view.SetWaitingIndicator(false);
		}

		/// <summary>
		/// Keeps only partners whose AveragePowerPerKg is above zero. The result is materialised
		/// into a list so it can be counted and enumerated again.
		/// </summary>
		private List<VirtualPartnerData> FilterPrivateProfiles(IEnumerable<VirtualPartnerData> virtualPartners)
		{
			// AveragePowerPerKg comes 0 for private , non enrolled, or users without power meter
			var filtered = virtualPartners.Where(vp => vp.AveragePowerPerKg > 0);

			return filtered.ToList();
		}

		/// <summary>
		/// Gives the name sort direction: null when sorting by time, otherwise true for ascending.
		/// For example, Name with Descending gives false here, and GetTimeOrder then gives null.
		/// </summary>
		private bool? GetNameOrder()
		{
			if (orderType == VirtualPartnerOrderType.Time)
				return null;

			return order == VirtualPartnerOrder.Ascending;
		}

		private bool? GetTimeOrder()
		{
			if (orderType == VirtualPartnerOrderType.Name)
				return null;

			return order == VirtualPartnerOrder.Ascending;
		}
	}
}
