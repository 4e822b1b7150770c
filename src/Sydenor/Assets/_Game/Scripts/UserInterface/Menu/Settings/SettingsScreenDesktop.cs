/*
 * Builds the desktop in-ride settings screen: a 500-wide scroll panel and a keyboard/controller
 * navigation graph over every visible control. The graph is rebuilt whenever the settings view
 * calls NavigationInit, the number of open dialogs changes, or reality level settings are hidden.
 * While a dialog is open, only the dialog buttons are navigable. Otherwise the settings form one
 * vertical chain starting below the close button. Optional rows are null when hidden and are
 * skipped through ?? fallbacks. Every row's Right link goes to Close, and the bottom row wraps
 * Down to Close.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;
using UIFactory = Sydenor.UI.Factories.ButtonFactory;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsScreenDesktop : SettingsScreenBase
    {
        private UINavigation navigation;
        
        protected override TitleViewBase CreateTitleView()
        {
            return Create<TitleViewDesktop>(transform);
        }

        protected override SettingsViewBase CreateSettingsView()
        {
            return Create<SettingsViewDesktop>(settingsScrollView.Content.transform);
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            navigation = AddComponent<UINavigation>();
            navigation.ListLeftUpOverScroll = new Vector2(-128f, -128f);
            navigation.ListRightDownOverScroll = new Vector2(80f, 80f);


            // The settings view invokes this delegate to have the graph rebuilt once its controls
            // are in place.
            settingsView.Controller.NavigationInit = UpdateNavigation;

            // Moving the dialog layer to the last sibling draws it above the title and scroll
            // panel.
            dialogsView.SetAsLastSibling();
            // Opening or closing a dialog switches the graph between the dialog map and the
            // settings chain.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;
        }

        /// <summary>
        /// Hiding reality level settings changes which rows exist, so links that pointed at the
        /// hidden dropdown must be rebuilt.
        /// </summary>
        public override void HideRealityLevelSettings()
        {
            base.HideRealityLevelSettings();
            
            UpdateNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            settingsScrollView.Width = 500f;
            // A workout uses a fixed 356 height. Otherwise the panel leaves 192 of the screen
            // free; for example, a screen height of 1080 gives 888.
            settingsScrollView.Height = controller.Workout
                ? 356f
                : Height - 192f;
            settingsScrollView.Layout();

            settingsScrollView.Content.Width = settingsScrollView.Width;
            // A new coroutine starts on every layout pass to fit the content height to the
            // settings view a frame later.
            StartCoroutine(LayoutInNextFrame());
        }
        
        private void UpdateNavigation()
        {
            // The graph is rebuilt from scratch each time, so no stale links survive from an
            // earlier layout.
            navigation.Clear();

            // Dialog
            if (dialogsView.IsAnyDialogDisplayed)
            {
                // The first and last dialogs' main buttons are the ends of the dialog map. With
                // one dialog open, index 0 and count minus 1 are the same, so both nodes wrap the
                // same button.
                var nodeDialogMapBottomLeft = navigation.Add(dialogsView.GetDialog(0).MainButton.ButtonComponent);
                var nodeDialogMapBottomRight =
                    navigation.Add(dialogsView.GetDialog(dialogsView.GetDialogsCount() - 1).MainButton.ButtonComponent);
                NavigationNodesFactory.CreateDialogsNavigation(navigation, dialogsView, nodeDialogMapBottomLeft,
                    nodeDialogMapBottomRight);

                
                navigation.UpdateTopology();
            }
            else
            {
                // The settings chain runs top to bottom in the order nodes are added here. Each
                // optional row is null when its condition fails.
                var nodeClose = navigation.Add(titleView.CloseButton.ButtonComponent);
                
                // Power units, and drafting below, only appear for the Cycling sport profile.
                var nodeCycling = settingsView.Controller.CurrentSportProfile == SportProfile.Cycling ? navigation.Add(settingsView.PowerUnitDropdown.ButtonComponent) : null;
                var nodeAutoPause = navigation.Add(settingsView.AutoPauseToggle.ToggleComponent);
                var nodeRiderCameraDistance = navigation.Add(settingsView.RiderCameraDistanceDropdown.ButtonComponent);
                var nodeGraphicsQuality = navigation.Add(settingsView.GraphicsQualityDropdown.ButtonComponent);
                var nodeVideoQuality = navigation.Add(settingsView.VideoQualityDropdown.ButtonComponent);
                var nodeDrafting = settingsView.Controller.CurrentSportProfile == SportProfile.Cycling ? navigation.Add(settingsView.DraftingDropdown.ButtonComponent) : null;
                var nodeAltitudeChart = navigation.Add(settingsView.ShowDetailAltitudeChartToggle.ToggleComponent);
                var nodeNearby = navigation.Add(settingsView.ShowNearbyListToggle.ToggleComponent);
                var nodeSplitInfo = navigation.Add(settingsView.ShowSplitInfoToggle.ToggleComponent);
                var nodeEnableWarmUp = navigation.Add(settingsView.EnableWarmUpToggle.ToggleComponent);
                var nodeEnableCoolDown = navigation.Add(settingsView.EnableCoolDownToggle.ToggleComponent);
                var nodeEnableSounds = navigation.Add(settingsView.EnableSoundsToggle.ToggleComponent);
                var nodeAllowPanorama = navigation.Add(settingsView.AllowPanoramaToggle.ToggleComponent);
                // The language dropdown is tested for existence, because it may not have been
                // created.
                var nodeLanguage = settingsView.LanguageDropdown ? navigation.Add(settingsView.LanguageDropdown.ButtonComponent) : null;
                var nodeUIScale = navigation.Add(settingsView.UIScaleDropdown.ButtonComponent);
                // Reality level needs both an existing dropdown and the Cycling profile.
                var nodeRealityLevel = settingsView.RealityLevelDropdown && settingsView.Controller.CurrentSportProfile == SportProfile.Cycling ? navigation.Add(settingsView.RealityLevelDropdown.ButtonComponent) : null;
                var nodeAllowGlobalBike = settingsView.Controller.CanChangeBikeSource ? navigation.Add(settingsView.UseGlobalBikeToggle.ToggleComponent) : null;
                // Both simulator rows depend on the same flag, so they are either both present or
                // both null.
                var nodeAllowSimulator = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorEnabledToggle.ToggleComponent) : null;
                var nodeSimulatorByPower = settingsView.Controller.CanUseSimulators ? navigation.Add(settingsView.SimulatorPowerDropdown.ButtonComponent) : null;
                var nodeShowRouteHash = settingsView.Controller.CanShowRouteHash ? navigation.Add(settingsView.ShowRouteHashToggle.ToggleComponent) : null;

                // Up from Close takes the first of these that exists. For example, without route
                // hash or global bike rows on a cycling profile with the dropdown present, it
                // lands on reality level. With none of them, it lands on UI scale.
                var firstLayoutNode = nodeShowRouteHash ?? nodeAllowGlobalBike ?? nodeRealityLevel ?? nodeUIScale;
                
                // Left and Down from Close both enter the first row: power unit when cycling,
                // otherwise auto pause.
                nodeClose.Left(nodeCycling ?? nodeAutoPause)
                    .Down(nodeCycling ?? nodeAutoPause)
                    .Up(firstLayoutNode);
                // When nodeCycling is null, the ?. skips the whole Right/Down/Up chain.
                nodeCycling?.Right(nodeClose)
                    .Down(nodeAutoPause)
                    .Up(nodeClose);

                nodeAutoPause.Right(nodeClose)
                    .Down(nodeRiderCameraDistance)
                    .Up(nodeCycling ?? nodeClose);
                nodeRiderCameraDistance.Right(nodeClose)
                    .Down(nodeGraphicsQuality)
                    .Up(nodeAutoPause);

                nodeGraphicsQuality.Right(nodeClose)
                    .Down(nodeVideoQuality)
                    .Up(nodeRiderCameraDistance);
                nodeVideoQuality.Right(nodeClose)
                    .Down(nodeDrafting ?? nodeAltitudeChart)
                    .Up(nodeGraphicsQuality);

                nodeDrafting?.Right(nodeClose)
                    .Down(nodeAltitudeChart)
                    .Up(nodeVideoQuality);
                nodeAltitudeChart.Right(nodeClose)
                    .Down(nodeNearby)
                    .Up(nodeDrafting ?? nodeVideoQuality);

                nodeNearby.Right(nodeClose)
                    .Down(nodeSplitInfo)
                    .Up(nodeAltitudeChart);
                nodeSplitInfo.Right(nodeClose)
                    .Down(nodeEnableWarmUp)
                    .Up(nodeNearby);

                nodeEnableWarmUp.Right(nodeClose)
                    .Down(nodeEnableCoolDown)
                    .Up(nodeSplitInfo);
                nodeEnableCoolDown.Right(nodeClose)
                    .Down(nodeEnableSounds)
                    .Up(nodeEnableWarmUp);

                nodeEnableSounds.Right(nodeClose)
                    .Down(nodeAllowPanorama)
                    .Up(nodeEnableCoolDown);
                nodeAllowPanorama.Right(nodeClose)
                    .Down(nodeLanguage ?? nodeUIScale )
                    .Up(nodeEnableSounds);

                nodeLanguage?.Right(nodeClose)
                    .Down(nodeUIScale)
                    .Up(nodeAllowPanorama);
                nodeUIScale.Right(nodeClose)
                    .Down(nodeRealityLevel ?? nodeAllowGlobalBike ?? nodeAllowSimulator ?? nodeClose)
                    .Up(nodeLanguage ?? nodeAllowPanorama);

                nodeRealityLevel?.Right(nodeClose)
                    .Down(nodeAllowGlobalBike ?? nodeAllowSimulator ?? nodeClose)
                    .Up(nodeUIScale);
                nodeAllowGlobalBike?.Right(nodeClose)
                    .Down(nodeAllowSimulator ?? nodeClose)
                    .Up(nodeRealityLevel ?? nodeUIScale);

                nodeAllowSimulator?.Right(nodeClose)
                    .Down(nodeSimulatorByPower)
                    .Up(nodeAllowGlobalBike ?? nodeRealityLevel ?? nodeUIScale);
                nodeSimulatorByPower?.Right(nodeClose)
                    .Down(nodeShowRouteHash)
                    .Up(nodeAllowSimulator);
                nodeShowRouteHash?.Right(nodeClose)
                    .Down(nodeClose)
                    .Up(nodeSimulatorByPower);
               
                // Close is the default focus when navigation starts.
                navigation.Default = nodeClose;
                
                navigation.UpdateTopology();
            }
        }
    }
}
