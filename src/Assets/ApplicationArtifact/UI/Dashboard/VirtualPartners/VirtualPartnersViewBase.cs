/*
 * Base dashboard panel for virtual partners. It shows a riders-on-route label, a live count with
 * an icon, a watch button and a 3D model of the user. In Awake it adds a
 * VirtualPartnersViewController, which keeps that model current. Subclasses choose the model
 * through CreateModelView, which Initialize calls last, and may extend SetRidersCount and
 * LayoutChildren. The model is switched on and off with the view's own enable state.
 */
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public abstract class VirtualPartnersViewBase : UIView
	{
		private const string LiveRacersIconPath = "Images/Icons/icon-racer";

		private UILabel ridersOnRouteLabel;
		protected UIImageLabel liveRacersLabel;
		protected BaseModelView modelView;

		public UIButton WatchButton { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			// This is added in Awake, before Initialize builds any children. The controller finds
			// this view through GetComponent in its own Awake.
			this.AddComponent<VirtualPartnersViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Colors.Black80;
			SetCornerRadius(16);

			ridersOnRouteLabel = LabelFactory.Create(transform);
			ridersOnRouteLabel.name = "ridersOnRouteLabel";
			ridersOnRouteLabel.Size = new Vector2(255, 31);
			ridersOnRouteLabel.Alignment = TextAnchor.MiddleLeft;
			ridersOnRouteLabel.Color = Colors.White;
			
			liveRacersLabel = ImageLabelFactory.Create(transform);
			liveRacersLabel.name = "liveRacersLabel";
			liveRacersLabel.Label.Color = Colors.LightGray;
			liveRacersLabel.Image.Sprite = Resources.Load<Sprite>(LiveRacersIconPath);
			// The icon is drawn at half its native size.
			liveRacersLabel.Image.Size = liveRacersLabel.Image.NativeSize / 2;
			liveRacersLabel.Image.Color = Colors.LightGray;
			liveRacersLabel.Label.Alignment = TextAnchor.MiddleLeft;
			liveRacersLabel.Size = new Vector2(255, 31);
			liveRacersLabel.Label.Size = new Vector2(228, 25);

			WatchButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("watchButton"), null, ButtonSize.Plain);
			WatchButton.name = "WatchButton";

            // The watch button is hidden when running in the macOS editor.
            if (Application.platform == RuntimePlatform.OSXEditor)
            {
                WatchButton.Hidden = true;
            }

            modelView = CreateModelView();
		}

		protected abstract BaseModelView CreateModelView();

		/// <summary>
		/// The base writes a fixed label and the live count but ignores virtualPartners. Subclasses
		/// can use that value.
		/// </summary>
		public virtual void SetRidersCount(int liveRiders, int virtualPartners = 0)
		{
			ridersOnRouteLabel.Text = I18n.Dashboard.Get("virtualPartnersMeAndLabel");
			liveRacersLabel.Text = I18n.Dashboard.Get("virtualPartnersLiveRiders", liveRiders);
		}

		/// <summary>
		/// Only a RiderModelView takes the bike type; any other model gets the user's look without
		/// it.
		/// </summary>
		public void InitModel(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId, BikeType bikeType)
		{
			if (modelView is RiderModelView riderModelView)
                riderModelView.Initialize(gender, skinColor, jerseyColor, jerseyId, bikeType);
			else
				modelView.Initialize(gender, skinColor, jerseyColor, jerseyId);
		}

		public void SetGender(UserGender gender)
		{
			modelView.SetGender(gender);
		}

		public void SetJerseyColor(Color color)
		{
			modelView.SetJerseyColor(color);
		}

		public void SetSkinColor(Color color)
		{
			modelView.SetSkinColor(color);
		}

		public void ReloadJersey()
		{
			modelView.ReloadModelTextures();
		}

		public void SetJerseyId(int jerseyId)
		{
			modelView.SetJersey(jerseyId);
		}

		public void SetModelBike(BikeType bikeType)
		{
			// This does nothing for models that are not a RiderModelView.
			if (modelView is RiderModelView riderModelView)
                riderModelView.SetBike(bikeType);
        }

		protected override void OnDisable()
		{
			base.OnDisable();

			// The null check skips the model while it has not been created yet.
			if (modelView != null)
				modelView.Active = false;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (modelView != null)
				modelView.Active = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			ridersOnRouteLabel.Layout(0, 0, 0, 0, 167, 40, 0, 0);
			liveRacersLabel.Layout(0, 0, 0, 0, 167, 104, 0, 0);
			WatchButton.Layout(1, 1, 1, 1, 0, 0, 25, 20);
		}
	}
}
