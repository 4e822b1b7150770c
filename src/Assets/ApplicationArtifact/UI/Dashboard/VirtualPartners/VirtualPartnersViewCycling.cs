/*
 * Cycling version of the partners panel. It uses a rider model, adds a label with the virtual
 * partner count and an Edit button, and places the watch button beside Edit.
 */
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
	public class VirtualPartnersViewCycling : VirtualPartnersViewBase
	{
		private const string VirtualPartnersIconPath = "Images/Icons/icon-virtual";

		private UIImageLabel virtualPartnersLabel;

		public UIButton EditButton { get; private set; }
		public System.Action ButtonClickAction { get; set; }

		private bool pedalingMode;
		private float modeElapsedTime;

		protected override BaseModelView CreateModelView()
		{
            return UIRect.Create<VirtualPartnersRiderModelView>(transform);
		}

		protected override void Initialize()
		{
			base.Initialize();
			
			virtualPartnersLabel = ImageLabelFactory.Create(transform);
			virtualPartnersLabel.name = "virtualPartnersLabel";
			virtualPartnersLabel.Size = new Vector2(255, 25);
			virtualPartnersLabel.Label.Color = Colors.LightGray;
			virtualPartnersLabel.Label.Size = new Vector2(228, 25);
			virtualPartnersLabel.Label.Alignment = TextAnchor.MiddleLeft;
			virtualPartnersLabel.Image.Sprite = Resources.Load<Sprite>(VirtualPartnersIconPath);
			virtualPartnersLabel.Image.Size = virtualPartnersLabel.Image.NativeSize / 2;
			virtualPartnersLabel.Image.Color = Colors.LightGray;

			EditButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("editButton"), null, ButtonSize.Plain);
			EditButton.name = "EditButton";
			// A click calls ButtonClickAction only when it is set, so the action can be assigned
			// after Initialize.
			EditButton.OnClick.AddListener(() => ButtonClickAction?.Invoke());
			
		}
		
		/// <summary>
		/// This override has no default for virtualPartners. A call through a
		/// VirtualPartnersViewCycling reference must pass both counts, while a call through the
		/// base type gets 0 from the base default.
		/// </summary>
		public override void SetRidersCount(int liveRiders, int virtualPartners)
		{
			base.SetRidersCount(liveRiders, virtualPartners);
			virtualPartnersLabel.Text = I18n.Dashboard.Get("virtualPartnersVirtualPartners", virtualPartners);
			liveRacersLabel.Text = I18n.Dashboard.Get("virtualPartnersLiveRiders", liveRiders);
		}

        private void SetPedalingMode(bool pedaling)
        {
		}

		protected override void Update()
		{
			base.Update();

			if (modeElapsedTime > 15)
            {
				SetPedalingMode(!pedalingMode);
			}

			modeElapsedTime += Time.deltaTime;
        }

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			virtualPartnersLabel.Layout(0, 0, 0, 0, 167, 76, 0, 0);
			EditButton.Layout(1, 1, 1, 1, 0, 0, 25, 20);
			WatchButton.Layout(1, 1, 1, 1, 0, 0, 0, 20);
			// Puts the watch button's right edge 20 units left of the edit button's left edge.
			WatchButton.Right = EditButton.Left - 20;
		}
	}
}
