/*
 * A single-selection list of riders that tracks the selected rider by user id, so the selection
 * can be restored after the data reloads. Selecting a row goes through OnItemSelected into
 * UpdateSelection, which recolours visible items and stores the id. Update runs a pending reselect
 * once, after RacersListViewController.SetItems has reloaded the list.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Sydenor.Backend.Event;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.ListView;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Dashboard.Event.StartList
{
	public class RacersListView : UIListView
	{
		/// <summary>
		/// -1 means no rider has been selected yet.
		/// </summary>
		private int selectedItemUserId = -1;
		public Action<EventRiderData> RacerSelected { get; set; }
		public RacersListViewController Controller { get; private set; }
		public bool NeedReselectLastItem { get; set; } = false;

		protected override void Awake()
		{
			base.Awake();
			// The controller is attached in Awake, so it exists before Initialize and finds this
			// view in its own Awake.
			Controller = gameObject.AddComponent<RacersListViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			AllowsMultipleSelection = false;
			
			OnItemSelected.AddListener(UpdateSelection);
			
			SetScrollbarThickness(6);
			
			ScrollViewFactory.SetStyle(this);
		}
		/// <summary>
		/// Goes through OnItemSelected so every listener runs, including UpdateSelection.
		/// </summary>
		public void SetSelectedItem(RacersListItemView listViewItem)
		{
			var path = GetPath(listViewItem);
			OnItemSelected.Invoke(path.section, path.row);
		}

		/// <summary>
		/// Only visible items are searched. If the stored rider is not among them, or none was
		/// stored, the first visible item is selected; an empty list selects nothing.
		/// </summary>
		public void ReselectLastItem()
		{
			if (selectedItemUserId > -1) {
				foreach (RacersListItemView item in VisibleItems)
				{
					if (item.Data.UserId == selectedItemUserId)
					{
						SetSelectedItem(item);
						return;
					}
				}
			}
			
			if (VisibleItems.Length > 0)
			{
				SetSelectedItem(VisibleItems[0] as RacersListItemView);
			}
		}

		protected override void Update()
		{
			base.Update();

			// Deferred to Update so that reselection happens after ReloadData has produced the
			// visible items.
			if (NeedReselectLastItem)
			{
				ReselectLastItem();
				NeedReselectLastItem = false;
			}
		}

		/// <summary>
		/// Clears the highlight on all visible items, marks each selected path, and remembers the
		/// chosen rider's user id.
		/// </summary>
		private void UpdateSelection(int section, int row)
		{
			var path = new ListViewPath(section, row);
			SelectItem(path);
			
			foreach (RacersListItemView item in VisibleItems)
			{
				item.Selected = false;
			}
			
			foreach (ListViewPath itemPath in SelectedPaths)
			{
				RacersListItemView listViewItem = (RacersListItemView) GetVisibleItem(itemPath);
				listViewItem.Selected = true;
			}
			
			RacersListItemView selectedItem = GetVisibleItem(path) as RacersListItemView;
			selectedItemUserId = selectedItem.Data.UserId;
		}
	}
}
