using System;
using System.Collections.Generic;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.CurrentValues
{
    /// <summary>
    /// Box of the rider's current values (power, heart rate, cadence, speed...), filled by its
    /// <see cref="CurrentValuesViewController"/>. A click calls <see cref="ConnectTrainerAction"/>; while no value
    /// is supported an overlay offers to connect a trainer.
    /// </summary>
    public abstract class CurrentValuesViewBase : UIView
    {
        protected const string AssetsPathFormat = "Images/Icons/{0}";
        protected const string HeartIcon = "icon-heart";

        private static readonly Vector2 DefaultSize = new Vector2(204, 84);

        protected readonly Dictionary<UiSydenorAttribute, UILabel> deviceSourceViews = new Dictionary<UiSydenorAttribute, UILabel>();
        private readonly HashSet<UiSydenorAttribute> supportedAttributes = new HashSet<UiSydenorAttribute>();

        protected UnitSystem unitSystem = UnitSystem.Metric;

        protected UILabel heartRateLabel;
        protected UILabel heartRateZoneLabel;
        protected UILabel cadenceLabel;
        protected UIImage heartRateIcon;
        protected UIImage cadenceIcon;

        protected UIView connectTrainerOverlay;
        private UILabel connectTrainerLabel;

        public CurrentValuesViewController Controller { get; private set; }

        public Button ButtonComponent { get; private set; }

        /// <summary>
        /// Called when the view is clicked; the connect overlay is offered only when set.
        /// </summary>
        public Action ConnectTrainerAction { get; set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = gameObject.AddComponent<CurrentValuesViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            Size = DefaultSize;
            BackgroundColor = Colors.Black50;
            SetCornerRadius(Sizes.CornerRadius);

            cadenceLabel = LabelFactory.Create(transform, fontSize: 18, fontTypeFace: FontTypeFace.Monospaced);
            cadenceLabel.name = nameof(cadenceLabel);
            cadenceLabel.Color = Colors.White;
            cadenceLabel.Size = new Vector2(35, 22);
            cadenceLabel.Alignment = TextAnchor.MiddleRight;

            deviceSourceViews.Add(UiSydenorAttribute.Cadence, cadenceLabel);

            connectTrainerOverlay = Create<UIView>(transform, nameof(connectTrainerOverlay));
            connectTrainerOverlay.BackgroundColor = Colors.Black90;
            connectTrainerOverlay.SetCornerRadius(Sizes.CornerRadius);

            connectTrainerOverlay.RaycastTarget = false;

            connectTrainerLabel = LabelFactory.Create(connectTrainerOverlay.transform, I18n.Settings.Get("devicesConnectButton"));
            connectTrainerLabel.name = nameof(connectTrainerLabel);

            ButtonComponent = AddComponent<Button>();
            ButtonComponent.onClick.AddListener(() => ConnectTrainerAction?.Invoke());

            ShowConnectButton(false);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            connectTrainerOverlay.Size = Size;
            connectTrainerOverlay.Position = Vector2.zero;
            connectTrainerLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f);
        }

        /// <summary>
        /// Sets the units the values are shown in.
        /// </summary>
        public virtual void SetUnits(UnitSystem value)
        {
            unitSystem = value;
        }

        /// <summary>
        /// Shows the value of the attribute in its label, hidden when not supported.
        /// </summary>
        public virtual void UpdateValue(UiSydenorAttribute attribute, double value, bool support)
        {
            if (support)
                supportedAttributes.Add(attribute);
            else
                supportedAttributes.Remove(attribute);

            ShowConnectButton(ConnectTrainerAction != null && supportedAttributes.Count == 0);

            var view = GetDeviceSourceView(attribute);
            if (view == null)
                return;

            view.Active = support;
            view.Text = double.IsNaN(value) ? "N/A" : UiSydenorAttributeExtension.FormatAttributeValue(attribute, value, unitSystem);
        }

        /// <summary>
        /// Gets the label of the attribute, null if the view shows none.
        /// </summary>
        protected UILabel GetDeviceSourceView(UiSydenorAttribute attribute)
        {
            deviceSourceViews.TryGetValue(attribute, out var view);
            return view;
        }

        /// <summary>
        /// Shows or hides the overlay with the button that connects a trainer.
        /// </summary>
        protected void ShowConnectButton(bool show)
        {
            connectTrainerOverlay.Active = show;
        }
    }
}
