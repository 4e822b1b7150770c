/*
 * Single-selection list of racer rows that keeps track of the selected rider by user id rather
 * than by row. Any selection, from a click or from code, goes through OnItemSelected:
 * UpdateSelection clears every visible highlight, highlights the selected path and stores the
 * rider's id. After the controller reloads data and sets NeedReselectLastItem, the next Update
 * reselects that rider if a visible row has its id, otherwise the first visible row.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI.ListView;
using UnityEngine.Events;
using ListViewPath = PeldaRia.UI.ListView.ListViewPath;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
	public class RacersListView : UIListView
	{
		/// <summary>
		/// -1 means no rider is remembered yet; ReselectLastItem only searches when the value is
		/// greater.
		/// </summary>
		private int selectedItemUserId = -1;
		
		public Action<Backend.Event.EventRiderData> RacerSelected { get; set; }

		public RacersListViewController Controller { get; private set; }
		
		public bool NeedReselectLastItem { get; set; }
		
		protected override void Awake()
		{
			base.Awake();
			Controller = AddComponent<RacersListViewController>();
		}
		
		protected override void Initialize()
		{
			base.Initialize();
			this.AllowsMultipleSelection = false;
			this.OnItemSelected.AddListener(UpdateSelection);
			SetScrollbarThickness(6);
			ScrollViewFactory.SetStyle(this);
		}

		/// <summary>
		/// Fires the full OnItemSelected event instead of highlighting directly, so other listeners
		/// such as the screen's detail panel also react to a selection made in code.
		/// </summary>
		public void SetSelectedItem(RacersListItemView listViewItem)
		{
			var path = GetPath(listViewItem);
			OnItemSelected.Invoke(path.section, path.row);
		}

		public void ReselectLastItem()
		{
			if (selectedItemUserId > -1)
			{
				// Only visible rows are searched. If the remembered rider is filtered out or has
				// no visible row, the code falls back to the first visible row.
				foreach (RacersListItemView listViewItem in VisibleItems)
				{
					if (listViewItem.Data.UserId == selectedItemUserId)
					{
						SetSelectedItem(listViewItem);
						return;
					}
				}
			}
			
			if (VisibleItems.Length > 0)
			{
				SetSelectedItem((RacersListItemView)VisibleItems[0]);
			}
		}
		
		/// <summary>
		/// The flag is cleared after reselecting, so each SetItems leads to one reselect.
		/// </summary>
		protected override void Update()
		{
			base.Update();
			if (NeedReselectLastItem)
			{
				ReselectLastItem();
				NeedReselectLastItem = false;
			}
		}
		
		private void UpdateSelection(int section, int row)
		{
			var selectedPath = new ListViewPath(section, row);
			this.SelectItem(selectedPath);
			foreach (RacersListItemView listViewItem in this.VisibleItems)
			{
				listViewItem.Selected = false;
			}
			foreach (ListViewPath listViewPath in this.SelectedPaths)
			{
				((RacersListItemView)this.GetVisibleItem(listViewPath)).Selected = true;
			}
			
			var selectedItemView = GetVisibleItem(selectedPath) as RacersListItemView;
			selectedItemUserId = selectedItemView.Data.UserId;
		}
	}
}
