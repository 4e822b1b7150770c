/*
 * Builds a rounded, dark card that shows one event: its name, local start time, rider count, and
 * optional lock, trainer and group-ride icons, plus Start List and Watch buttons. Initialize
 * creates every child once. Set then fills the texts, toggles the icons and enables the buttons
 * from the event's values, and flags a relayout. LayoutChildren places the buttons and chains the
 * icon positions based on which icons Set left active. The Start List button reads the currently
 * selected event from DashboardController when clicked, so that controller must be assigned before
 * the button is used.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using Sydenor.Backend.Event;
using Sydenor.UI.Common;
using Sydenor.UI.ChangeRoute.Filter;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Event
{
	public class EventDetailViewBase : UIView
	{
		private const string ClockIconPath = "Images/Icons/icon-clock";
		private const string RiderIconPath = "Images/Icons/icon-cyclist";
		private const string LockIconPath = "Images/Icons/icon-lock";
		private const string TrainerIconPath = "Images/Icons/icon-trainer";
		private const string GroupRideIcon = "Images/Icons/icon-groupride";
			
		/// <summary>
		/// Called with the id and type of the dashboard's selected event; either value is null when
		/// nothing is selected.
		/// </summary>
		public Action<int?, EventType?> ShowStartList { get; set; }
		public EventsDashboardViewController DashboardController { get; set; }

		public UIButton StartListButton { get; private set; }
		public UIButton WatchButton { get; private set; }

		/// <summary>
		/// Holds the name and start-time labels, which its VerticalLayoutGroup stacks 10 units
		/// apart.
		/// </summary>
		protected UIRect raceInfo;
		protected UIImageLabel raceRidersLabel;
		protected UIImage groupRideIcon;

		private UIImage passwordIcon;
		private UIImage trainerIcon;
		
		private VerticalLayoutGroup layout;

		private UILabel raceNameLabel;
		private UIImageLabel startTimeLabel;

		protected override void Initialize()
		{
			base.Initialize();

			MaskChildren = true;
			SetCornerRadius(16);
			
			BackgroundColor = Colors.Black80;

			raceInfo = UIRect.Create<UIRect>(transform, "raceInfo");
			raceInfo.Size = new Vector2(255, 85);
			layout = raceInfo.AddComponent<VerticalLayoutGroup>();
			layout.childControlHeight = false;
			layout.childForceExpandWidth = false;
			
			raceNameLabel = LabelFactory.Create(raceInfo.transform, 25, FontTypeFace.Proportional);
			raceNameLabel.ResizeTextForBestFit = true;
			raceNameLabel.ResizeTextMinSize = 14;
			raceNameLabel.ResizeTextMaxSize = 25;
			raceNameLabel.Color = Colors.White;
			raceNameLabel.Alignment = TextAnchor.MiddleLeft;
			raceNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
			layout.spacing = 10f;
			
			startTimeLabel = ImageLabelFactory.Create(raceInfo.transform, Resources.Load<Sprite>(ClockIconPath), null, 19, FontTypeFace.Proportional);
			startTimeLabel.Label.Color = Colors.White;
			startTimeLabel.Label.Alignment = TextAnchor.MiddleLeft;
			startTimeLabel.Image.Size = new Vector2(20, 20);
			startTimeLabel.Label.Width = 371;
			startTimeLabel.HorizontalAlignment = HorizontalAlignment.Left;
			
			// Parented to the view itself rather than raceInfo, so the vertical layout group does
			// not position it.
			raceRidersLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(RiderIconPath), null, 19, FontTypeFace.Proportional);
			raceRidersLabel.name = "raceRidersLabel";
			raceRidersLabel.Label.Color = Colors.White;
			raceRidersLabel.Label.Alignment = TextAnchor.MiddleLeft;
			raceRidersLabel.Image.Size = new Vector2(20, 20);
			raceRidersLabel.Label.Width = 100;
			raceRidersLabel.HorizontalAlignment = HorizontalAlignment.Left;
			
			StartListButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("startListButton"), null,
				ButtonSize.Plain, ButtonStyle.Plain);
			StartListButton.name = "StartListButton";
			// Does nothing unless DashboardController is set; the null-conditional reads pass null
			// id and type when no event is selected.
			StartListButton.OnClick.AddListener(() =>
			{
				if (DashboardController != null)
				{
					ShowStartList?.Invoke(DashboardController.SelectedEvent?.Id, DashboardController.SelectedEvent?.Type);
				}
			});

			WatchButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("watchButton"), null,
				ButtonSize.Plain, ButtonStyle.Plain);
			WatchButton.name = "WatchButton";
			
			// The Watch button is hidden only when running in the macOS editor.
			if (Application.platform == RuntimePlatform.OSXEditor)
			{
				WatchButton.Hidden = true;
			}
			
			passwordIcon = UIRect.Create<UIImage>(transform, "passwordIcon");
			passwordIcon.Sprite = Resources.Load<Sprite>(LockIconPath);
			passwordIcon.Size = new Vector2(22, 22);

			trainerIcon = UIRect.Create<UIImage>(transform, "trainerIcon");
			trainerIcon.Sprite = Resources.Load<Sprite>(TrainerIconPath);
			trainerIcon.Size = new Vector2(34, 34);

			groupRideIcon = UIRect.Create<UIImage>(transform, "groupRideIcon");
			groupRideIcon.Sprite = Resources.Load<Sprite>(GroupRideIcon);
			groupRideIcon.Size = new Vector2(26, 26);
		}

		/// <summary>
		/// Call only after Initialize has created the labels, icons and buttons.
		/// </summary>
		public virtual void Set(string raceName, EventType eventType, string authorName, DateTime startTimeUtc, int riders, bool passwordRequired, bool smartTrainersOnly, bool inProgress)
		{
			raceNameLabel.Text = raceName;
			raceNameLabel.TrimSize();
			// The UTC time is converted to the device's local time and printed in the current
			// culture's default format.
			startTimeLabel.Label.Text = startTimeUtc.ToLocalTime().ToString();
			raceRidersLabel.Label.Text = riders.ToString();
			
			passwordIcon.Active = passwordRequired;
			trainerIcon.Active = smartTrainersOnly;

			// The start list can only be opened when at least one rider is registered.
			StartListButton.Interactable = riders > 0;
			WatchButton.Interactable = inProgress;
			
			// Group rides show their icon and relabel the start-list button as participants. Every
			// other type resets both, so a reused card never keeps stale group-ride state.
			if (eventType == EventType.GroupRide)
			{
				groupRideIcon.Active = true;
				StartListButton.Text = I18n.Dashboard.Get("participantsButton");
			}
			else
			{
				groupRideIcon.Active = false;
				StartListButton.Text = I18n.Dashboard.Get("startListButton");
			}
			
			// Icon visibility may have changed, so positions must be recomputed.
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			WatchButton.Layout(1,1,1,1, 0, 0, 0, 20);
			// The Watch button sits 20 units to the left of the Start List button's left edge.
			WatchButton.Right = StartListButton.Left - 20;

			// x is the offset handed to the trainer icon. When the lock icon is active, x becomes
			// Width minus the lock's Left plus 10, which moves the trainer icon past the lock. For
			// example, Width 400 and lock Left 353 give x = 57.
			var x = 25f;
				
			if (passwordIcon.Active)
			{
				passwordIcon.Layout(1, 0, 1, .5f, 0, 30, x, 0);
				x = Width - passwordIcon.Left + 10;
			}

			if(trainerIcon.Active)
				trainerIcon.Layout(1, 0, 1, .5f, 0, 30, x, 0);
				
			// The icon sits 30 units past the name label's width, which TrimSize in Set fitted to
			// the text.
			if (groupRideIcon.Active)
			{
				groupRideIcon.Top =  41;
				groupRideIcon.Left = raceNameLabel.Width + 30;
			}
		}
	}
}
