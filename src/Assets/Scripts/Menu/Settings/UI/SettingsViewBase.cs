/*
 * Builds a settings panel in code: a vertical stack with a heading label above a two-column grid
 * of label and control pairs. Each control forwards user changes to a SettingsViewController that
 * Awake adds to the same object. Initialize creates rows only when the controller's sport profile
 * or capability flags allow them, so many control fields may stay null. Outside code then fills
 * dropdown items and selections through the Set... methods, and may strip rows with the Hide...
 * and workout methods. LayoutChildren sizes the grid using a cell size supplied by the concrete
 * subclass.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Sydenor.UI.Menu.Settings
{
	/// <summary>
	/// Abstract base for the settings panel; subclasses differ only in the grid cell size they
	/// return from GetGridCellSize.
	/// </summary>
	public abstract class SettingsViewBase : UIView
	{
		/// <summary>
		/// Added in Awake and read throughout Initialize (sport profile, capability flags, UI scale
		/// items), so it must exist before Initialize runs.
		/// </summary>
		public SettingsViewController Controller { get; private set; }

		/// <summary>
		/// Container for every settings row; its GridLayoutGroup arranges the labels and controls.
		/// </summary>
		UIRect routeSettings;
		GridLayoutGroup routeSettingsLayout;
		/// <summary>
		/// Outer vertical layout stacking the heading label above the routeSettings grid; spacing
		/// and padding are applied in LayoutChildren.
		/// </summary>
		VerticalLayoutGroup layout;

		UILabel routeSettingsLabel;
		UILabel powerUnitLabel;
		/// <summary>
		/// Public controls stay null when their row is not created for the current profile or
		/// flags, so callers must not assume they exist.
		/// </summary>
		public UIDropdown PowerUnitDropdown;
		UILabel routeAutoPauseLabel;
		public UISwitch AutoPauseToggle;
		UILabel riderCameraDistanceLabel;
		public UIDropdown RiderCameraDistanceDropdown;
		UILabel graphicsQualityLabel;
		public UIDropdown GraphicsQualityDropdown;
		UILabel videoQualityLabel;
		public UIDropdown VideoQualityDropdown;
		UILabel languageLabel;
		public UIDropdown LanguageDropdown;
		UILabel draftingLabel;
		public UIDropdown DraftingDropdown;
		UILabel showDetailAltitudeChartLabel;
		public UISwitch ShowDetailAltitudeChartToggle;
		UILabel showNearbyListLabel;
		public UISwitch ShowNearbyListToggle;
		UILabel showSplitInfoLabel;
		public UISwitch ShowSplitInfoToggle;
		UILabel enableWarmUpLabel;
		public UISwitch EnableWarmUpToggle;
		UILabel enableCoolDownLabel;
		public UISwitch EnableCoolDownToggle;
		UILabel enableSoundsLabel;
		public UISwitch EnableSoundsToggle;
		UILabel allowPanoramaLabel;
		public UISwitch AllowPanoramaToggle;
		UILabel uiScaleLabel;
		public UIDropdown UIScaleDropdown;

		UILabel realityLevelLabel;
		public UIDropdown RealityLevelDropdown;

		UILabel useGlobalBikeLabel;
		public UISwitch UseGlobalBikeToggle;
		UILabel simulatorEnabledLabel;
		public UISwitch SimulatorEnabledToggle;
		UILabel simulatorPowerLabel;
		public UIDropdown SimulatorPowerDropdown;

		UILabel showRouteHashLabel;
		public UISwitch ShowRouteHashToggle;

		protected override void Awake()
		{
			base.Awake();
			Controller = AddComponent<SettingsViewController>();
		}

		protected override void Initialize()
		{
			base.Initialize();

			// The vertical layout here and the grid below only get their sizes and spacing later,
			// in LayoutChildren.
			layout = AddComponent<VerticalLayoutGroup>();

			// Fitting both axes to preferred size lets the panel grow or shrink with the number of
			// rows actually created.
			var contentFitter = AddComponent<ContentSizeFitter>();
			contentFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			contentFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

			routeSettingsLabel = LabelFactory.Create(transform, I18n.Settings.Get("settingsRouteSettingsLabel"),
				25, FontTypeFace.Proportional);
			routeSettingsLabel.name = "routeSettingsLabel";
			routeSettingsLabel.Color = Colors.White;

			// Rows are added in pairs, label first and control second. The grid has two fixed
			// columns, so each label lands in the left column with its control beside it. Example:
			// for cycling, the power unit label fills cell 0 and its dropdown cell 1, then the
			// auto-pause label cell 2. Without cycling, the auto-pause label starts at cell 0.
			routeSettings = UIRect.Create<UIRect>(transform, "routeSettings");
			routeSettingsLayout = routeSettings.AddComponent<GridLayoutGroup>();
			routeSettingsLayout.name = "routeSettingsLayout";

			// The power unit row exists only for the cycling profile; SetPowerUnitItems and
			// SetPowerUnitSelectedItem do not check for null, so they must only be called in that
			// case.
			if (Controller.CurrentSportProfile == SportProfile.Cycling)
			{
				powerUnitLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsPowerUnitLabel"),
					16,
					FontTypeFace.Proportional);
				powerUnitLabel.name = "powerUnitLabel";
				powerUnitLabel.Color = Colors.White;

				PowerUnitDropdown = DropdownFactory.Create(routeSettings.transform, "PowerUnitDropdown", ButtonSize.Plain);

				// The dropdown index is cast straight to PowerUnit, so index i means the enum
				// value i. The items given to SetPowerUnitItems must therefore follow the enum's
				// order.
				PowerUnitDropdown.OnValueChanged.AddListener(i => { Controller.UpdatePowerUnit((PowerUnit) i); });
			}

			routeAutoPauseLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsAutoPauseLabel"),
				16,
				FontTypeFace.Proportional);
			routeAutoPauseLabel.name = "routeAutoPauseLabel";
			routeAutoPauseLabel.Color = Colors.White;
			// The switch sits inside its own container UIRect, which fills the grid cell.
			// LayoutChildren positions the switch within that container, and
			// SetWorkoutSpecificSettings removes the whole container.
			var togglerPauseTransform = UIRect.Create<UIRect>(routeSettings.transform, "AutoPauseToggleContainer");
			AutoPauseToggle = ToggleFactory.CreateSwitch(togglerPauseTransform.transform, "AutoPauseToggle");
			AutoPauseToggle.OnValueChanged.AddListener(isOn => { Controller.UpdateAutoPause(isOn); });
			
			riderCameraDistanceLabel = LabelFactory.Create(routeSettings.transform,
				I18n.Settings.Get("settingsCameraDistanceLabel"), 16,
				FontTypeFace.Proportional);
			riderCameraDistanceLabel.name = "riderCameraDistanceLabel";
			riderCameraDistanceLabel.Color = Colors.White;

			RiderCameraDistanceDropdown = DropdownFactory.Create(routeSettings.transform, "RiderCameraDistanceDropdown", ButtonSize.Plain);

			// As with power unit, the index is cast to RiderCameraDistance, so item order must
			// match the enum order.
			RiderCameraDistanceDropdown.OnValueChanged.AddListener(i =>
			{
				Controller.UpdateRiderCameraDistance((RiderCameraDistance) i);
			});
			
			graphicsQualityLabel = LabelFactory.Create(routeSettings.transform,
				I18n.Settings.Get("settingsGraphicsQualityLabel"), 16,
				FontTypeFace.Proportional);
			graphicsQualityLabel.name = "graphicsQualityLabel";
			graphicsQualityLabel.Color = Colors.White;

			GraphicsQualityDropdown = DropdownFactory.Create(routeSettings.transform, "GraphicsQualityDropdown", ButtonSize.Plain);

			// Unlike the enum-backed rows, graphics and video quality pass the raw dropdown index
			// to the controller unchanged.
			GraphicsQualityDropdown.OnValueChanged.AddListener(Controller.UpdateGraphicsQuality);

			videoQualityLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsVideoQualityLabel"),
				16,
				FontTypeFace.Proportional);
			videoQualityLabel.name = "videoQualityLabel";
			videoQualityLabel.Color = Colors.White;

			VideoQualityDropdown = DropdownFactory.Create(routeSettings.transform, "VideoQualityDropdown", ButtonSize.Plain);

			VideoQualityDropdown.OnValueChanged.AddListener(Controller.UpdateVideoQuality);

			// Drafting is another cycling-only row; SetDraftingItems and SetDraftingSelectedItem
			// assume it exists.
			if (Controller.CurrentSportProfile == SportProfile.Cycling)
			{
				draftingLabel = LabelFactory.Create(routeSettings.transform,
					I18n.Settings.Get("settingsDraftingLabel"), 16,
					FontTypeFace.Proportional);
				draftingLabel.name = "draftingLabel";
				draftingLabel.Color = Colors.White;

				DraftingDropdown = DropdownFactory.Create(routeSettings.transform, "DraftingDropdown", ButtonSize.Plain);

				DraftingDropdown.OnValueChanged.AddListener(i =>
				{
					// The index is looked up in UserSettingsData.DraftingDisplayUnitsVales. The
					// dropdown items must be listed in that collection's order, and an index
					// outside it would fail.
					var unit = UserSettingsData.DraftingDisplayUnitsVales[i];
					Controller.UpdateDrafting(unit);
				});
			}

			showDetailAltitudeChartLabel = LabelFactory.Create(routeSettings.transform,
				I18n.Settings.Get("settingsShowDetailAltitudeChartLabel"), 16,
				FontTypeFace.Proportional);
			showDetailAltitudeChartLabel.name = "showDetailAltitudeChartLabel";
			showDetailAltitudeChartLabel.Color = Colors.White;
			// This container, and the next two, are created without a name, unlike the other
			// toggle containers.
			var togglerDetailAltitudeChartTransform = UIRect.Create<UIRect>(routeSettings.transform, null);
			ShowDetailAltitudeChartToggle =
				ToggleFactory.CreateSwitch(togglerDetailAltitudeChartTransform.transform, "ShowDetailAltitudeChartToggle");
				ShowDetailAltitudeChartToggle.OnValueChanged.AddListener(isOn => { Controller.UpdateShowDetailAltitudeChart(isOn); });

			showNearbyListLabel = LabelFactory.Create(routeSettings.transform,
				I18n.Settings.Get("settingsShowNearbyListLabel"), 16,
				FontTypeFace.Proportional);
			showNearbyListLabel.name = "showNearbyListLabel";
			showNearbyListLabel.Color = Colors.White;
			var togglerNearbyListTransform = UIRect.Create<UIRect>(routeSettings.transform, null);
			ShowNearbyListToggle =
				ToggleFactory.CreateSwitch(togglerNearbyListTransform.transform, "ShowNearbyListToggle");
			ShowNearbyListToggle.OnValueChanged.AddListener(isOn => { Controller.UpdateShowNearbyList(isOn); });

			showSplitInfoLabel = LabelFactory.Create(routeSettings.transform,
				I18n.Settings.Get("settingsShowSplitInfoLabel"), 16,
				FontTypeFace.Proportional);
			showSplitInfoLabel.name = "showSplitInfoLabel";
			showSplitInfoLabel.Color = Colors.White;
			var togglerSplitInfoTransform = UIRect.Create<UIRect>(routeSettings.transform, null);
			ShowSplitInfoToggle =
				ToggleFactory.CreateSwitch(togglerSplitInfoTransform.transform, "ShowSplitInfoToggle");
			ShowSplitInfoToggle.OnValueChanged.AddListener(isOn => { Controller.UpdateShowSplitInfo(isOn); });

			enableWarmUpLabel = LabelFactory.Create(routeSettings.transform,
				I18n.Settings.Get("settingsEnableWarmupLabel"), 16,
				FontTypeFace.Proportional);
			enableWarmUpLabel.name = "enableWarmUpLabel";
			enableWarmUpLabel.Color = Colors.White;
			var togglerEnableWarmUpTransform = UIRect.Create<UIRect>(routeSettings.transform, "EnableWarmUpToggleContainer");
			EnableWarmUpToggle = ToggleFactory.CreateSwitch(togglerEnableWarmUpTransform.transform, "EnableWarmUpToggle");

			EnableWarmUpToggle.OnValueChanged.AddListener(Controller.UpdateEnableWarmUp);

			enableCoolDownLabel = LabelFactory.Create(routeSettings.transform,
				I18n.Settings.Get("settingsEnableCooldownLabel"), 16,
				FontTypeFace.Proportional);
			enableCoolDownLabel.name = "enableCoolDownLabel";
			enableCoolDownLabel.Color = Colors.White;
			var togglerEnableCoolDownTransform = UIRect.Create<UIRect>(routeSettings.transform, "EnableCoolDownToggleContainer");
			EnableCoolDownToggle =
				ToggleFactory.CreateSwitch(togglerEnableCoolDownTransform.transform, "EnableCoolDownToggle");

			EnableCoolDownToggle.OnValueChanged.AddListener(Controller.UpdateEnableCoolDown);

			enableSoundsLabel = LabelFactory.Create(routeSettings.transform,
				I18n.Settings.Get("settingsEnableSoundsLabel"), 16,
				FontTypeFace.Proportional);
			enableSoundsLabel.name = "enableSoundsLabel";
			enableSoundsLabel.Color = Colors.White;
			var togglerEnableSoundsTransform = UIRect.Create<UIRect>(routeSettings.transform, "EnableSoundsToggleContainer");
			EnableSoundsToggle = ToggleFactory.CreateSwitch(togglerEnableSoundsTransform.transform, "EnableSoundsToggle");

			EnableSoundsToggle.OnValueChanged.AddListener(Controller.UpdateEnableSounds);
			
			allowPanoramaLabel = LabelFactory.Create(routeSettings.transform,
				I18n.Settings.Get("settingsAllowPanoramicViewLabel"), 16,
				FontTypeFace.Proportional);
			allowPanoramaLabel.name = "allowPanoramaLabel";
			allowPanoramaLabel.Color = Colors.White;
			var togglerAllowPanoramaTransform = UIRect.Create<UIRect>(routeSettings.transform, "AllowPanoramaToggleContainer");
			AllowPanoramaToggle = ToggleFactory.CreateSwitch(togglerAllowPanoramaTransform.transform, "AllowPanoramaToggle");

			AllowPanoramaToggle.OnValueChanged.AddListener(Controller.UpdateAllowPanorama);

			// The language label text comes from the General table, not the Settings table used by
			// the other rows.
			languageLabel = LabelFactory.Create(routeSettings.transform, I18n.General.Get("languageLabel"),
				16,
				FontTypeFace.Proportional);
			languageLabel.name = "languageLabel";
			languageLabel.Color = Colors.White;

			LanguageDropdown = DropdownFactory.Create(routeSettings.transform, "LanguageDropdown", ButtonSize.Plain);
			LanguageDropdown.OnValueChanged.AddListener(newIndex =>
			{
				// Reacts only while the dropdown reports a selection. When SelectedIndex is -1, a
				// change does not open the controller's language dialog.
				if (LanguageDropdown.SelectedIndex > -1)
				{
					Controller.ShowUpdateLanguageDialog(newIndex);
				}
			});

			uiScaleLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsUiScaleLabel"),
				16,
				FontTypeFace.Proportional);
			uiScaleLabel.name = "uiScaleLabel";
			uiScaleLabel.Color = Colors.White;

			UIScaleDropdown = DropdownFactory.Create(routeSettings.transform, "UIScaleDropdown", ButtonSize.Plain);
			// This is the only dropdown filled here from the controller rather than through a
			// Set... method. The selection is assigned before the listener is added, so that
			// assignment cannot reach this listener.
			UIScaleDropdown.SetItems(Controller.UIScaleItems);
			UIScaleDropdown.SelectedIndex = Controller.UiScaleIndex;
			// Writes straight to the controller property, not through an Update... method.
			UIScaleDropdown.OnValueChanged.AddListener(index => { Controller.UiScaleIndex = index; });

			if (Controller.CurrentSportProfile == SportProfile.Cycling)
			{
				realityLevelLabel = LabelFactory.Create(routeSettings.transform,
					I18n.Settings.Get("settingsRealityLevelLabel"), 16,
					FontTypeFace.Proportional);
				realityLevelLabel.name = "realityLevelLabel";
				realityLevelLabel.Color = Colors.White;

				RealityLevelDropdown = DropdownFactory.Create(routeSettings.transform, "RealityLevelDropdown", ButtonSize.Plain);

				RealityLevelDropdown.OnValueChanged.AddListener(Controller.UpdateRealityLevel);
			}

			// No listener is attached here; InitializeGlobalBikeToggle sets the starting value
			// first and only then subscribes.
			if (Controller.CanChangeBikeSource)
			{
				useGlobalBikeLabel = LabelFactory.Create(routeSettings.transform,
					I18n.Settings.Get("settingsUseGlobalBikeLabel"), 16,
					FontTypeFace.Proportional);
				useGlobalBikeLabel.name = "useGlobalBikeLabel";
				useGlobalBikeLabel.Color = Colors.White;
				var togglerUseGlobalBikeTransform =
					UIRect.Create<UIRect>(routeSettings.transform, "UseGlobalBikeToggleContainer");
				UseGlobalBikeToggle =
					ToggleFactory.CreateSwitch(togglerUseGlobalBikeTransform.transform, "UseGlobalBikeToggle");
			}

			// The simulator switch gets its listener later in InitializeSimulatorToggle. The power
			// dropdown is wired now, and its setters assume this flag was true.
			if (Controller.CanUseSimulators)
			{
				simulatorEnabledLabel = LabelFactory.Create(routeSettings.transform,
					I18n.Settings.Get("settingsUseSimulatorLabel"), 16,
					FontTypeFace.Proportional);
				simulatorEnabledLabel.name = "simulatorEnabledLabel";
				simulatorEnabledLabel.Color = Colors.White;
				var togglerSimulatorEnabledTransform =
					UIRect.Create<UIRect>(routeSettings.transform, "SimulatorEnabledToggleContainer");
				SimulatorEnabledToggle =
					ToggleFactory.CreateSwitch(togglerSimulatorEnabledTransform.transform, "SimulatorEnabledToggle");
				simulatorPowerLabel = LabelFactory.Create(routeSettings.transform,
					I18n.Settings.Get("settingsSimulatorPowerLabel"), 16,
					FontTypeFace.Proportional);
				simulatorPowerLabel.name = "simulatorPowerLabel";
				simulatorPowerLabel.Color = Colors.White;

				SimulatorPowerDropdown = DropdownFactory.Create(routeSettings.transform, "SimulatorPowerDropdown", ButtonSize.Plain);
				SimulatorPowerDropdown.OnValueChanged.AddListener(Controller.UpdateSimulatorPower);
			}

			// As with the bike toggle, the listener for this switch is added by
			// InitializeShowRouteHashToggle.
			if (Controller.CanShowRouteHash)
			{
				showRouteHashLabel = LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsShowArHashLabel"), 16,
					FontTypeFace.Proportional);
				showRouteHashLabel.name = "showRouteHashLabel";
				showRouteHashLabel.Color = Colors.White;
				var togglerShowRouteHashTransform = UIRect.Create<UIRect>(routeSettings.transform, "ShowRouteHashToggleContainer");
				ShowRouteHashToggle = ToggleFactory.CreateSwitch(togglerShowRouteHashTransform.transform, "ShowRouteHashToggle");
			}
		}

		/// <summary>
		/// Retitles the heading for workouts and destroys the rows not used there. It keeps
		/// auto-pause, camera distance, graphics, video, language, panorama, reality level,
		/// simulator and route hash rows. Each label is destroyed together with its control, or the
		/// control's container, so the grid's left-label and right-control pairing stays aligned.
		/// The null checks skip rows that were never created for this profile.
		/// </summary>
		public void SetWorkoutSpecificSettings()
		{
			routeSettingsLabel.Text = I18n.Settings.Get("workoutSettings");

			if (powerUnitLabel != null)
			{
				Destroy(powerUnitLabel.gameObject);
			}

			if (PowerUnitDropdown != null)
			{
				Destroy(PowerUnitDropdown.gameObject);
			}

			if (draftingLabel != null)
			{
				Destroy(draftingLabel.gameObject);
			}

			if (DraftingDropdown != null)
			{
				Destroy(DraftingDropdown.gameObject);
			}

			if (showDetailAltitudeChartLabel != null)
			{
				Destroy(showDetailAltitudeChartLabel.gameObject);
			}

			if (ShowDetailAltitudeChartToggle != null)
			{
				// The parent is the container UIRect made in Initialize. Destroying it removes the
				// switch along with the grid cell it occupied.
				Destroy(ShowDetailAltitudeChartToggle.transform.parent.gameObject);
			}

			if (showNearbyListLabel != null)
			{
				Destroy(showNearbyListLabel.gameObject);
			}

			if (ShowNearbyListToggle != null)
			{
				Destroy(ShowNearbyListToggle.transform.parent.gameObject);
			}

			if (showSplitInfoLabel != null)
			{
				Destroy(showSplitInfoLabel.gameObject);
			}

			if (ShowSplitInfoToggle != null)
			{
				Destroy(ShowSplitInfoToggle.transform.parent.gameObject);
			}

			if (enableWarmUpLabel != null)
			{
				Destroy(enableWarmUpLabel.gameObject);
			}

			if (EnableWarmUpToggle != null)
			{
				Destroy(EnableWarmUpToggle.transform.parent.gameObject);
			}

			if (enableCoolDownLabel != null)
			{
				Destroy(enableCoolDownLabel.gameObject);
			}

			if (EnableCoolDownToggle != null)
			{
				Destroy(EnableCoolDownToggle.transform.parent.gameObject);
			}

			if (useGlobalBikeLabel != null)
			{
				Destroy(useGlobalBikeLabel.gameObject);
			}

			if (UseGlobalBikeToggle != null)
			{
				Destroy(UseGlobalBikeToggle.transform.parent.gameObject);
			}

			if (uiScaleLabel != null)
			{
				Destroy(uiScaleLabel.gameObject);
			}

			if (UIScaleDropdown != null)
			{
				Destroy(UIScaleDropdown.gameObject);
			}
			
			if (enableSoundsLabel != null)
			{
				Destroy(enableSoundsLabel.gameObject);
			}

			if (EnableSoundsToggle != null)
			{
				Destroy(EnableSoundsToggle.transform.parent.gameObject);
			}
		}

		/// <summary>
		/// Removes the reality level row. Setting the dropdown field to null makes the
		/// SetRealityLevel... methods return early afterwards.
		/// </summary>
		public void HideRealityLevelSettings()
		{
			if (realityLevelLabel != null)
			{
				Destroy(realityLevelLabel.gameObject);
			}

			if (RealityLevelDropdown != null)
			{
				Destroy(RealityLevelDropdown.gameObject);
				RealityLevelDropdown = null;
			}
		}

		/// <summary>
		/// Removes the language row. Setting the dropdown to null lets SetLanguageItems and
		/// SetLanguageSelectedItem skip their work instead of touching a removed control.
		/// </summary>
		public void HideLanguage()
		{
			if (languageLabel != null)
			{
				Destroy(languageLabel.gameObject);
			}

			if (LanguageDropdown != null)
			{
				Destroy(LanguageDropdown.gameObject);
				LanguageDropdown = null;
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// 40 units separate the heading from the grid; the top and bottom padding are 20 each.
			layout.spacing = 40f;
			layout.padding.top = 20;
			layout.padding.bottom = 20;

			SetGridLayoutParameters(routeSettingsLayout);

			// Every switch gets the same Layout call inside its container cell. The null checks
			// skip switches not created for the current profile or flags.
			if (AutoPauseToggle != null)
			{
				AutoPauseToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}
			
			if (ShowDetailAltitudeChartToggle != null)
			{
				ShowDetailAltitudeChartToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}

			if (ShowNearbyListToggle != null)
			{
				ShowNearbyListToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}

			if (ShowSplitInfoToggle != null)
			{
				ShowSplitInfoToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}

			if (EnableWarmUpToggle != null)
			{
				EnableWarmUpToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}

			if (EnableCoolDownToggle != null)
			{
				EnableCoolDownToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}

			if (EnableSoundsToggle != null)
			{
				EnableSoundsToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}

			if (AllowPanoramaToggle != null)
			{
				AllowPanoramaToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}

			if (UseGlobalBikeToggle != null)
			{
				UseGlobalBikeToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}

			if (SimulatorEnabledToggle != null)
			{
				SimulatorEnabledToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}

			if (ShowRouteHashToggle != null)
			{
				ShowRouteHashToggle.Layout(left: 0.5f, top: 0.5f, right: 0.5f, bottom: 0.5f);
			}
		}

		/// <summary>
		/// Fixes the grid at two columns, matching the label and control pairs added in Initialize.
		/// Cells are 5 apart horizontally and 20 apart vertically and are centered at the top. The
		/// cell size comes from the subclass.
		/// </summary>
		void SetGridLayoutParameters(GridLayoutGroup layout)
		{
			layout.cellSize = GetGridCellSize();
			layout.spacing = new Vector2(5.0f, 20.0f);
			layout.childAlignment = TextAnchor.UpperCenter;
			layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			layout.constraintCount = 2;
		}

		/// <summary>
		/// Has no null check, so it is valid only when the cycling row was created.
		/// </summary>
		public void SetPowerUnitItems(string[] items)
		{
			PowerUnitDropdown.SetItems(items);
		}
		
		/// <summary>
		/// Assumes the auto-pause switch exists; it is created for every profile.
		/// </summary>
		public void SetRouteAutopause(bool pause)
		{
			AutoPauseToggle.IsOn = pause;
		}

		public void SetPowerUnitSelectedItem(int index)
		{
			PowerUnitDropdown.SelectedIndex = index;
		}

		public void SetRiderCameraDistanceItems(string[] items)
		{
			RiderCameraDistanceDropdown.SetItems(items);
		}
		
		public void SetRiderCameraDistanceSelectedItem(int index)
		{
			RiderCameraDistanceDropdown.SelectedIndex = index;
		}

		public void SetGraphicsQualityItems(string[] items)
		{
			GraphicsQualityDropdown.SetItems(items);
		}

		public void SetGraphicsQualitySelectedItem(int index)
		{
			GraphicsQualityDropdown.SelectedIndex = index;
		}

		public void SetVideoQualityItems(string[] items)
		{
			VideoQualityDropdown.SetItems(items);
		}

		/// <summary>
		/// Guarded because HideLanguage may already have removed and cleared the dropdown.
		/// </summary>
		public void SetLanguageItems(string[] items)
		{
			if (LanguageDropdown == null)
			{
				return;
			}

			LanguageDropdown.SetItems(items);
		}

		/// <summary>
		/// Like the power unit setters, this and SetDraftingSelectedItem require the cycling-only
		/// drafting row.
		/// </summary>
		public void SetDraftingItems(string[] items)
		{
			DraftingDropdown.SetItems(items);
		}

		public void SetVideoQualitySelectedItem(int index)
		{
			VideoQualityDropdown.SelectedIndex = index;
		}

		public void SetLanguageSelectedItem(int index)
		{
			if (LanguageDropdown == null)
			{
				return;
			}

			LanguageDropdown.SelectedIndex = index;
		}

		public void SetDraftingSelectedItem(int index)
		{
			DraftingDropdown.SelectedIndex = index;
		}

		/// <summary>
		/// Guarded because the row exists only for cycling and HideRealityLevelSettings may have
		/// cleared it.
		/// </summary>
		public void SetRealityLevelItems(string[] items)
		{
			if (RealityLevelDropdown == null)
			{
				return;
			}

			RealityLevelDropdown.SetItems(items);
		}

		public void SetRealityLevelSelectedItem(int index)
		{
			if (RealityLevelDropdown == null)
			{
				return;
			}

			RealityLevelDropdown.SelectedIndex = index;
		}

		/// <summary>
		/// Greys the label and disables the dropdown button instead of removing the row. The
		/// dropdown null check also protects the label, since both are created together.
		/// </summary>
		public void SetRealityLevelEnabled(bool enable)
		{
			if (RealityLevelDropdown == null)
			{
				return;
			}

			realityLevelLabel.Color = enable ? Colors.White : Color.gray;
			RealityLevelDropdown.ButtonComponent.interactable = enable;
		}

		/// <summary>
		/// These switch setters do not check for null. They rely on rows that Initialize always
		/// creates, but some of them are removed by SetWorkoutSpecificSettings.
		/// </summary>
		public void SetEnableDetailAltitudeChart(bool enable)
		{
			ShowDetailAltitudeChartToggle.IsOn = enable;
		}

		public void SetEnableNearbyList(bool enable)
		{
			ShowNearbyListToggle.IsOn = enable;
		}

		public void SetShowSplitInfo(bool enable)
		{
			ShowSplitInfoToggle.IsOn = enable;
		}

		public void SetEnableWarmUp(bool enable)
		{
			EnableWarmUpToggle.IsOn = enable;
		}

		public void SetEnableCoolDown(bool enable)
		{
			EnableCoolDownToggle.IsOn = enable;
		}

		public void SetEnableSounds(bool enable)
		{
			EnableSoundsToggle.IsOn = enable;
		}

		public void SetAllowPanorama(bool enable)
		{
			AllowPanoramaToggle.IsOn = enable;
		}

		/// <summary>
		/// Supplies the grid cell size used by SetGridLayoutParameters on every layout pass.
		/// </summary>
		protected abstract Vector2 GetGridCellSize();

		/// <summary>
		/// Sets the starting value on the underlying toggle before subscribing, so that value
		/// cannot reach this listener. Each call adds another listener, so it should run once per
		/// view. It does nothing when the controller disallowed changing the bike source.
		/// </summary>
		public void InitializeGlobalBikeToggle(bool enable)
		{
			if (UseGlobalBikeToggle == null)
			{
				return;
			}

			UseGlobalBikeToggle.ToggleComponent.isOn = enable;
			UseGlobalBikeToggle.OnValueChanged.AddListener(isOn => { Controller.SetUseGlobalBike(isOn); });
		}

		/// <summary>
		/// Uses the same order as InitializeGlobalBikeToggle: set the starting value, then
		/// subscribe. It does nothing when simulators are unavailable.
		/// </summary>
		public void InitializeSimulatorToggle(bool enable)
		{
			if (SimulatorEnabledToggle == null)
			{
				return;
			}

			SimulatorEnabledToggle.ToggleComponent.isOn = enable;
			SimulatorEnabledToggle.OnValueChanged.AddListener(isOn => { Controller.SetSimulatorEnabled(isOn); });
		}

		/// <summary>
		/// Has no null check, so it and SetSimulatorPowerSelectedItem are valid only when
		/// CanUseSimulators was true during Initialize.
		/// </summary>
		public void SetSimulatorPowerItems(string[] items)
		{
			SimulatorPowerDropdown.SetItems(items);
		}

		public void SetSimulatorPowerSelectedItem(int index)
		{
			SimulatorPowerDropdown.SelectedIndex = index;
		}

		/// <summary>
		/// Uses the same set-then-subscribe order as the other Initialize... toggles, and returns
		/// early when the route hash row was not created.
		/// </summary>
		public void InitializeShowRouteHashToggle(bool enable)
		{
			if (ShowRouteHashToggle == null)
			{
				return;
			}

			ShowRouteHashToggle.ToggleComponent.isOn = enable;
			ShowRouteHashToggle.OnValueChanged.AddListener(isOn => { Controller.SetShowRouteHash(isOn); });
		}
	}
}
