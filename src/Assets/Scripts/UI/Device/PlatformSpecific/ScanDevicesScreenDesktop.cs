/*
 * The desktop device-scan screen. It keeps a keyboard or controller navigation graph in step with
 * whichever buttons are currently active. The graph is rebuilt when the list value changes, when
 * the shown device changes (one frame later), when the display-all button's visibility changes,
 * and when connecting starts or stops. It is also rebuilt when a per-frame check sees that the
 * number of list rows has changed. UpdateNavigation has three modes: only the cancel button while
 * connecting, only the first dialog's main button while a dialog is shown, and otherwise a full
 * graph linking the title buttons, the selected-device buttons and the device list. Escape cancels
 * a connection in progress.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Sydenor.UI.Common.Navigation;
using PeldaRia.UI;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class ScanDevicesScreenDesktop : ScanDevicesScreenBase
    {
        private UINavigation navigation;
        /// <summary>
        /// Last seen row count. Because it starts at 0, the first Update with a non-empty list
        /// triggers a rebuild.
        /// </summary>
        private int itemCount = 0;
        
        protected override void Initialize()
        {
            base.Initialize();

            ScannedDevicesListView.OnValueChanged.AddListener(e => { UpdateNavigation(); });
            // The rebuild after a device change runs through a coroutine, one frame later, rather
            // than at once.
            SelectedDeviceView.Controller.DeviceChangedAction = () => { StartCoroutine(UpdateNavigationInNextFrame()); };
            SelectedDeviceView.DisplayAllButtonVisibilityChanged = UpdateNavigation;
            // Created last in Initialize. UpdateNavigation dereferences it, so none of the
            // callbacks registered above may fire before this line.
            navigation = AddComponent<UINavigation>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Update()
        {
            base.Update();

            // Polling catches rows added or removed without a value-change event; the count is
            // stored after the rebuild.
            if (itemCount != ScannedDevicesListView.Content.transform.childCount)
            {
                UpdateNavigation();
                itemCount = ScannedDevicesListView.Content.transform.childCount;
            }
        }

        public override SelectedDeviceViewBase CreateSelectedDeviceView()
        {
            return Create<SelectedDeviceViewDesktop>(transform);
        }

        public override void ShowConnectingProgress(bool connecting)
        {
            base.ShowConnectingProgress(connecting);

            if (connecting)
            {
                // Gives the cancel button focus as soon as connecting begins.
                connectingIndicator.cancelButton.ButtonComponent.Select();
            }

            UpdateNavigation();
        }

        public override void OnEscape()
        {
            // While connecting, Escape cancels the connection instead of running the base escape
            // handling.
            if (connectingIndicator.Active)
            {
                Controller.CancelConnectingToDevice();
            }
            else
            {
                base.OnEscape();
            }
        }

        public override void UpdateNavigation()
        {
            // The graph is rebuilt from scratch each time, so nodes for buttons that became
            // inactive drop out.
            navigation.Clear();

            if (connectingIndicator.Active)
            {
                // While connecting, cancel is the only reachable node.
                var cancelConnectionButton = navigation.Add(connectingIndicator.cancelButton.ButtonComponent);
                navigation.Default = cancelConnectionButton;
                navigation.UpdateTopology();
                return;
            }

            if (dialogsView.IsAnyDialogDisplayed)
            {
                var dialogButton = navigation.Add(dialogsView.GetDialog(0).MainButton.ButtonComponent);
                navigation.Default = dialogButton;
                // Makes the dialog's main button the default but leaves nothing selected.
                navigation.Deselect();
                navigation.UpdateTopology();
                return;
            }


            // Each optional button is added only if it is active in the hierarchy; otherwise its
            // node is null. The quit button is always added.
            var displayAllButton = SelectedDeviceView.DisplayAllButton.ActiveInHierarchy
                ? navigation.Add(SelectedDeviceView.DisplayAllButton.ButtonComponent)
                : null;
            var infoButton = TitleView.InfoButton.ActiveInHierarchy
                ? navigation.Add(TitleView.InfoButton.ButtonComponent)
                : null;
            var quitButton = navigation.Add(TitleView.CloseButton.ButtonComponent);
            var calibrationButton = SelectedDeviceView.CalibrationButton.ActiveInHierarchy
                ? navigation.Add(SelectedDeviceView.CalibrationButton.ButtonComponent)
                : null;
            var changeTrainerButton = SelectedDeviceView.ChangeTrainerButton.ActiveInHierarchy
                ? navigation.Add(SelectedDeviceView.ChangeTrainerButton.ButtonComponent)
                : null;
            var disconnectButton = SelectedDeviceView.DisconnectButton.ActiveInHierarchy
                ? navigation.Add(SelectedDeviceView.DisconnectButton.ButtonComponent)
                : null;
            var debugButton = SelectedDeviceView.DebugButton.ActiveInHierarchy
                ? navigation.Add(SelectedDeviceView.DebugButton.ButtonComponent)
                : null;
            // Builds nodes for the device list rows and returns its top node; the third result is
            // not needed here.
            var (devicesNodes, listTopNode, _) = NavigationNodesFactory.GetListNodes(navigation, ScannedDevicesListView);
            // The list's right-hand neighbour is the first present button among change trainer,
            // calibration, disconnect and display all, falling back to quit. For example, with
            // only disconnect active, the result is disconnect.
            var listRightNode = changeTrainerButton ?? calibrationButton ?? disconnectButton ?? displayAllButton ?? quitButton;
            // The node reached by moving left from quit: info if present, then display all, then
            // the list's right neighbour.
            var infoButtonRightNode = infoButton ?? displayAllButton ?? listRightNode ?? listTopNode;
            var displayAllListNode =
                displayAllButton ?? changeTrainerButton ?? calibrationButton ?? disconnectButton ?? debugButton ?? listTopNode;

            // The info button wraps left and right to quit. Down goes into the list, or to the
            // side buttons if the list has no top node.
            infoButton?.Left(quitButton).Right(quitButton).Down(listTopNode ?? displayAllListNode).Up(listTopNode ?? infoButton);
            // Down from quit enters display all or the first side button. Up wraps to the lowest
            // present side button, or back to quit.
            quitButton.Left(infoButtonRightNode).Right(infoButton ?? listTopNode ?? listRightNode).Down(displayAllListNode)
                .Up(displayAllButton ?? debugButton ?? disconnectButton ?? quitButton);
            // The side buttons form a vertical column. Each leads left into the list and right to
            // quit, and each skips neighbours that are missing.
            calibrationButton?.Left(listTopNode).Right(quitButton).Down(changeTrainerButton ?? disconnectButton).Up(quitButton);
            changeTrainerButton?.Left(listTopNode).Right(quitButton).Down(disconnectButton).Up(calibrationButton ?? quitButton);
            disconnectButton?.Left(listTopNode).Right(quitButton).Down(debugButton ?? quitButton).Up(changeTrainerButton ?? calibrationButton ?? quitButton);
            displayAllButton?.Left(listTopNode).Right(quitButton).Down(quitButton).Up(quitButton);
            // The debug button sits below disconnect and returns to it going up or left.
            debugButton?.Left(disconnectButton).Right(quitButton).Down(quitButton).Up(disconnectButton);

            // Links the list rows: left to info (or quit), right to the chosen right-hand
            // neighbour.
            NavigationNodesFactory.CreateListNavigation(devicesNodes, infoButton ?? quitButton, listRightNode ?? quitButton);
            // Quit is the default focus whenever the full graph is built.
            navigation.Default = quitButton;
            navigation.UpdateTopology();
        }

        /// <summary>
        /// Yields once, so the rebuild runs on the following frame.
        /// </summary>
        private IEnumerator UpdateNavigationInNextFrame()
        {
            yield return null;
            UpdateNavigation();
        }
    }
}
