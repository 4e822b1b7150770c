/*
 * Abstract start-list screen laid out in two columns. The left column holds the filter bar above
 * the racer list. The right column holds the career-level logo, a rider model view and a user
 * detail panel. Initialize wires the filter bar's callbacks to StartListScreenController and
 * passes it the list's controller. Selecting a row looks up that rider and refreshes the right
 * column: the first rider initializes the model and reveals the logo, later riders update the
 * model in place. Subclasses supply the title view and the model view.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Dashboard.Event.StartList;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.OnlineRace.StartList
{
	public abstract class StartListScreenBase : ScreenWithBackground
	{
		public RacersFilterView RacersFilterView { get; private set; }
		
		public BaseModelView ModelView { get; private set; }
		
		public UICachedRawImageView CareerLevelLogoImage { get; private set; }
		
		public StartListScreenController Controller { get; private set; }
		
		private StartListUserDetailView userDetailView;
		
		protected TitleViewBase titleView;
		
		protected RacersListView racersListView;
		
		protected UIRect rightColumnRect;

		/// <summary>
		/// Space left under the list; subclasses can override it.
		/// </summary>
		protected virtual int BottomMargin { get; } = 88;
		
		protected UIWaitingIndicatorView waitingIndicator;
		
		protected override void Awake()
		{
			base.Awake();
			Controller = AddComponent<StartListScreenController>();
		}
		
		protected override void Initialize()
		{
			base.Initialize();
			CloseOnEscape = true;
			titleView = CreateTitleView();
			titleView.SetTitle(I18n.Dashboard.Get("onlineRacesStartList"));
			titleView.CloseButtonAction = Close;
			racersListView = UIRect.Create<RacersListView>(transform);
			racersListView.Size = new Vector2(447, 536);
			racersListView.CornerRadius = new Vector4(0, 0, 16, 16);
			racersListView.MaskChildren = true;
			racersListView.BackgroundColor = Colors.White25;
			racersListView.OnItemSelected.AddListener(OnRacerListItemSelected);
			racersListView.Z = -2000;
			// The screen controller sends sorted and filtered racers to this list controller, so
			// the link has to exist before the controller's first load finishes.
			Controller.RacersListViewController = racersListView.Controller;
			RacersFilterView = UIRect.Create<RacersFilterView>(transform);
			RacersFilterView.Size = new Vector2(447, 44);
			RacersFilterView.CornerRadius = new Vector4(16, 16, 0, 0);
			// Each filter change calls straight into the controller, which rebuilds the list from
			// its cached race data.
			RacersFilterView.OrderAction = Controller.SetOrder;
			RacersFilterView.OrderTypeAction = Controller.SetOrderType;
			RacersFilterView.SearchAction = Controller.Search;
			rightColumnRect = UIRect.Create<UIRect>(transform, "rightColumnRect");
			
			CareerLevelLogoImage = UIRect.Create<UICachedRawImageView>(rightColumnRect.transform, "CareerLevelLogoImage");
			CareerLevelLogoImage.Size = new Vector2(445, 50);
			// Stays hidden until the first rider has been selected.
			CareerLevelLogoImage.Active = false;
			
			ModelView = CreateModelView();
			ModelView.RaycastTarget = false;
			
			userDetailView = UIRect.Create<StartListUserDetailView>(rightColumnRect.transform, "userDetailView");
			userDetailView.Size = new Vector2(447, 116);
			userDetailView.Z = -2000;
			
			waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
			waitingIndicator.SetTarget(this);
			// Moved to the last sibling so that it draws above every child created before it, the
			// waiting indicator included.
			titleView.SetAsLastSibling();
		}
		
		protected abstract TitleViewBase CreateTitleView();
		
		protected abstract BaseModelView CreateModelView();

		private void OnRacerListItemSelected(int section, int row)
		{
			// Only the row is used, as an index into the controller's Data, so rows must match the
			// order of Data.
			var data = racersListView.Controller.Data[row];
			UpdateRightColumn(data);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			titleView.Width = Width;
			// The left column ends 10 to the left of the centre and the right column starts 10 to
			// the right of it, leaving a 20-unit gap.
			RacersFilterView.Right = Width * 0.5f - 10;
			RacersFilterView.Top = titleView.Height;
			
			// The list fills the height left over. For example, a height of 800, a title of 60,
			// the 44-high filter bar and the 88 margin give 608.
			racersListView.Height = Height - titleView.Height - RacersFilterView.Height - BottomMargin;
			racersListView.Right = Width * 0.5f - 10;
			racersListView.Top = RacersFilterView.Bottom;
			
			// The right column matches the filter bar plus the list in height, so both columns end
			// at the same line.
			rightColumnRect.Size = new Vector2(racersListView.Width, RacersFilterView.Height + racersListView.Height);
			rightColumnRect.Left = Width * 0.5f + 10;
			rightColumnRect.Top = titleView.Height;
			
			CareerLevelLogoImage.Width = rightColumnRect.Width;
			CareerLevelLogoImage.Top = 200;
			ModelView.Size = new Vector2(racersListView.Width, racersListView.Height + RacersFilterView.Height);
			ModelView.Position = new Vector2(60, 50);
			userDetailView.Layout(0, 1, 0, 1, 0, 0, 0, 0);
		}

		public virtual void ShowLoading(Boolean show)
		{
			if (show)
			{
				// Close is handed to the indicator.
				waitingIndicator.Show(Close);
			}
			else
			{
				waitingIndicator.Hide();
			}
		}

		private void UpdateRightColumn(Backend.Event.EventRiderData racer)
		{
			var racerJerseyColor = ColorUtils.FromHex(racer.JerseyColor);
			var racerSkinColor = ColorUtils.FromHex(racer.SkinColor);
			
			// The first selection builds the model with every attribute at once. Later selections
			// change gender, jersey, jersey colour and skin colour one by one on the existing
			// model.
			if (!ModelView.Initialized)
			{
				ModelView.Initialize(racer.Gender, racerSkinColor, racerJerseyColor, racer.JerseyId);
				CareerLevelLogoImage.Active = true;
			}
			else
			{
				ModelView.SetGender(racer.Gender);
				ModelView.SetJersey(racer.JerseyId);
				ModelView.SetJerseyColor(racerJerseyColor);
				ModelView.SetSkinColor(racerSkinColor);
			}
			
			CareerLevelLogoImage.Url = racer.CareerlevelLogoHorizontal;
			userDetailView.SetUserData(racer, false);
		}
	}
}
