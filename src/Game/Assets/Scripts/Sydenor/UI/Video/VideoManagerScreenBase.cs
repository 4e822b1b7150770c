/*
 * Shows a list of route videos, one row per entry in Data. Each row's status text, progress bar
 * and two buttons are chosen from that video's download status. The screen is the list's data
 * source and owns the views. The VideoManagerScreenController it adds in Awake fills Data, calls
 * ReloadList and pushes status and progress changes through UpdateDownloadStatus and
 * UpdateDownloadProgress. Row button clicks go back to the controller, sometimes through a
 * confirmation dialog first. Directional navigation is rebuilt whenever the visible rows or the
 * open dialogs change.
 */
using Caliburn.Micro;
using PeldaRia.UI.ListView;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Route.Messages;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.Backend.User.Settings;
using Sydenor.Utils;
using Sydenor.UI.Common.Title;

namespace Sydenor.UI.Video
{
    /// <summary>
    /// Subclasses only supply the title view through CreateTitle; the list, dialogs, layout and
    /// navigation are shared.
    /// </summary>
    public abstract class VideoManagerScreenBase : ScreenWithBackground, IListViewDataSource
    {
        /// <summary>
        /// Fixed row height, also used as the horizontal inset of the list in LayoutChildren.
        /// </summary>
        private const float ItemHeight = 100;
        /// <summary>
        /// One recycle key for all rows, since every row is the same VideoListViewItem type.
        /// </summary>
        private const string ItemRecycleId = "RecycleId";

        private TitleViewBase titleView;
        private UIListView videoListView;
        private DialogsView dialogsView;
        private UIView noVideosView;
        private UILabel noVideosLabel;
        private UINavigation navigation;

        private VideoManagerScreenController controller;

        public abstract TitleViewBase CreateTitle();

        /// <summary>
        /// Row source for the list, where a row index is a list index; null and empty both count as
        /// no videos. After replacing it, call ReloadList so the list and the empty-state view
        /// match it.
        /// </summary>
        public List<RouteVideoInfo> Data { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // Added here so the controller exists from the start; in its own Awake it finds this
            // screen with GetComponent on the same GameObject.
            controller = AddComponent<VideoManagerScreenController>();
        }

        protected override void Start()
        {
            base.Start();
            // Builds the first navigation graph once the views created in Initialize exist.
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.CloseOnEscape = true;

            // CreateTitle is abstract, so the concrete subclass decides which title view type is
            // built.
            titleView = CreateTitle();
            titleView.CloseButtonAction = Close;
            titleView.SetTitle(I18n.Other.Get("menuVideo"));

            videoListView = ListViewFactory.Create(transform);
            videoListView.name = nameof(videoListView);
            videoListView.BackgroundColor = Colors.White25;
            videoListView.SetCornerRadius(16);
            videoListView.MaskChildren = true;
            // The screen answers the list's row, height and header queries itself through the
            // Adapter region below.
            videoListView.DataSource = this;
            // Scrolling changes which rows exist, so navigation is rebuilt to cover only the
            // buttons of visible rows.
            videoListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);

            noVideosView = UIView.Create<UIView>(transform);
            noVideosView.Size = new Vector2(368, 64);
            noVideosView.SetCornerRadius(16);
            noVideosView.BackgroundColor = Colors.White25;

            noVideosLabel = LabelFactory.Create(noVideosView.transform, 16, Fonts.WorkSansBlack);
            noVideosLabel.Size = new Vector2(336, 64);
            noVideosLabel.Color = Colors.White;
            noVideosLabel.Text = I18n.Other.Get("videoManagerNoVideos");

            dialogsView = UIView.Create<DialogsView>(transform);
            // Not a raycast target, so the full-screen dialog layer does not swallow clicks meant
            // for the list beneath it.
            dialogsView.RaycastTarget = false;
            // Opening or closing a dialog switches navigation between the dialog's buttons and the
            // list.
            dialogsView.NumberOfDialogsChanged = UpdateNavigation;

            navigation = AddComponent<UINavigation>();
            navigation.AnimateTransition = false;
        }

        public void ReloadList()
        {
            // The list is rebuilt from the current Data first, then exactly one of the list and
            // the empty message is left active.
            videoListView.ReloadData();

            bool noVideos = (Data == null || Data.Count == 0);
            noVideosView.Active = noVideos;
            videoListView.Active = !noVideos;
        }

        public void UpdateDownloadStatus(int routeId, RouteVideoDownloadStatus status)
        {
            // Only rows currently on screen are updated. An off-screen row gets its current status
            // later, because GetItem reads it from the controller when the row is built.
            VideoListViewItem item = GetItem(routeId);
            if (item == null) return;

            string statusString = GetDownloadStatusString(status);
            item.SetStatus(statusString);
            // Button texts and interactivity use the same status tables as GetItem, so both paths
            // show the same row for the same status.
            item.SetLeftButtonText(GetLeftButtonText(status));
            item.SetLeftButtonInteractable(GetLeftButtonInteractable(status));
            item.SetRightButtonText(GetRightButtonText(status));
            item.SetRightButtonInteractable(GetRightButtonInteractable(status));
            item.SetDownloadProgressActive(GetDownloadProgressActive(status));
        }

        public void UpdateDownloadProgress(int routeId, float value)
        {
            VideoListViewItem item = GetItem(routeId);
            if (item == null) return;

            item.SetDownloadProgress(value);
        }

        public void ShowDeleteVideoDialog(int routeId)
        {
            DeleteVideoDialog dialog = dialogsView.ShowDialog<DeleteVideoDialog>();
            dialog.Modal = true;
            // Only the dialog's right button is wired here. routeId is captured so the delete
            // targets the row that opened the dialog.
            dialog.RightButtonClickAction = () =>
            {
                controller.DeleteVideo(routeId);
            };
        }

        public void ShowCancelVideoDownloadDialog(int routeId)
        {
            CancelVideoDownloadDialog dialog = dialogsView.ShowDialog<CancelVideoDownloadDialog>();
            dialog.Modal = true;
            // Like the delete dialog: the captured routeId ties the confirming right button to the
            // row that asked for the cancel.
            dialog.RightButtonClickAction = () =>
            {
                controller.CancelVideoDownload(routeId);
            };
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleView.Width = Width;
            titleView.Position = new Vector2(0, 0);
            
            // The list is narrower than the screen by ItemHeight and shorter by 150, so on a 1920
            // by 1080 screen it is 1820 by 930. The title's height is passed to Layout as an
            // offset below the title.
            videoListView.Size = new Vector2(Width - ItemHeight, Height - 150);
            videoListView.Layout(0.5f, 0, 0.5f, 0, 0, titleView.GetHeight(), 0, 0);

            noVideosView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            noVideosLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            // The dialog layer matches the screen's full size.
            dialogsView.Size = Size;
        }

        private ListViewPath GetItemPath(int routeId)
        {
            // MinValue is the not-found marker, checked by GetItem below.
            if (Data == null) return ListViewPath.MinValue;
            // FindIndex returns the row of the first entry with this route. Section 0 is used
            // because the adapter reports a single section.
            int index = Data.FindIndex(x => x.RouteId == routeId);
            return new ListViewPath(0, index);
        }

        private VideoListViewItem GetItem(int routeId)
        {
            ListViewPath path = GetItemPath(routeId);
            if (path == ListViewPath.MinValue) return null;
            return videoListView.GetVisibleItem(path) as VideoListViewItem;
        }

        /// <summary>
        /// Maps each status to its localized row label; a value outside the enum yields null.
        /// </summary>
        private string GetDownloadStatusString(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return I18n.Other.Get("videoManagerNotDownloaded");
                case RouteVideoDownloadStatus.Running:
                    return I18n.Other.Get("videoManagerDownloading");
                case RouteVideoDownloadStatus.Pausing:
                    return I18n.Other.Get("videoManagerPausing");
                case RouteVideoDownloadStatus.Paused:
                    return I18n.Other.Get("videoManagerPaused");
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerCancelling");
                case RouteVideoDownloadStatus.Cancelled:
                    return I18n.Other.Get("videoManagerCancelled");
                case RouteVideoDownloadStatus.Failed:
                    return I18n.Other.Get("videoManagerFailed");
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerDownloaded");
                default:
                    return null;
            }
        }

        /// <summary>
        /// The bar shows only while a download is running, pausing or cancelling. Paused, failed,
        /// cancelled and finished rows hide it.
        /// </summary>
        private bool GetDownloadProgressActive(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.Running:
                case RouteVideoDownloadStatus.Pausing:
                case RouteVideoDownloadStatus.Cancelling:
                    return true;
                default:
                    return false;
            }
        }

        private string GetSizeString(long bytes)
        {
            // Units.FormatMemory turns the byte count into text, which is then inserted into the
            // localized size pattern.
            return I18n.Other.Get("videoManagerSizeFormat", Units.FormatMemory(bytes));
        }

        private string GetQualityString(int quality)
        {
            return I18n.Other.Get("videoManagerQualityFormat", quality);
        }

        /// <summary>
        /// The left button is the primary action: pause while running, continue when paused, retry
        /// after a cancel or failure, select when done. Pausing and Cancelling keep the Pause label
        /// but are disabled by GetLeftButtonInteractable. None gets an empty label.
        /// </summary>
        private string GetLeftButtonText(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return string.Empty;
                case RouteVideoDownloadStatus.Running:
                    return I18n.Other.Get("videoManagerPause");
                case RouteVideoDownloadStatus.Paused:
                    return I18n.Other.Get("videoManagerContinue");
                case RouteVideoDownloadStatus.Cancelled:
                    return I18n.Other.Get("videoManagerRetry");
                case RouteVideoDownloadStatus.Failed:
                    return I18n.Other.Get("videoManagerRetry");
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerSelect");
                case RouteVideoDownloadStatus.Pausing:
                    return I18n.Other.Get("videoManagerPause");
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerPause");
                default:
                    return null;
            }
        }

        /// <summary>
        /// The right button is the removing action: cancel while a download is running, pausing or
        /// cancelling, and delete once it is paused, cancelled, failed or done.
        /// </summary>
        private string GetRightButtonText(RouteVideoDownloadStatus status)
        {
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    return string.Empty;
                case RouteVideoDownloadStatus.Running:
                    return I18n.Other.Get("videoManagerCancel");
                case RouteVideoDownloadStatus.Paused:
                    return I18n.Other.Get("videoManagerDelete");
                case RouteVideoDownloadStatus.Cancelled:
                    return I18n.Other.Get("videoManagerDelete");
                case RouteVideoDownloadStatus.Failed:
                    return I18n.Other.Get("videoManagerDelete");
                case RouteVideoDownloadStatus.Done:
                    return I18n.Other.Get("videoManagerDelete");
                case RouteVideoDownloadStatus.Pausing:
                    return I18n.Other.Get("videoManagerCancel");
                case RouteVideoDownloadStatus.Cancelling:
                    return I18n.Other.Get("videoManagerCancel");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Both buttons are locked while a pause or cancel is still settling. The click handlers
        /// also ignore these two states.
        /// </summary>
        private bool GetLeftButtonInteractable(RouteVideoDownloadStatus status)
        {
            if (status == RouteVideoDownloadStatus.Cancelling) return false;
            if (status == RouteVideoDownloadStatus.Pausing) return false;
            return true;
        }

        private bool GetRightButtonInteractable(RouteVideoDownloadStatus status)
        {
            if (status == RouteVideoDownloadStatus.Cancelling) return false;
            if (status == RouteVideoDownloadStatus.Pausing) return false;
            return true;
        }

        private void OnLeftButtonClicked(int routeId)
        {
            // The status is read fresh from the controller, not from the row's labels, so a click
            // acts on the current state even if the row text lags behind.
            RouteVideoDownloadStatus status = controller.GetDownloadStatus(routeId);
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    break;
                case RouteVideoDownloadStatus.Running:
                    controller.PauseVideoDownload(routeId);
                    break;
                case RouteVideoDownloadStatus.Paused:
                    controller.ResumeVideoDownloadAsync(routeId);
                    break;
                case RouteVideoDownloadStatus.Cancelled:
                    controller.RestartVideoDownloadAsync(routeId);
                    break;
                case RouteVideoDownloadStatus.Failed:
                    // A failed download first tries to resume. If that returns false, the download
                    // is restarted from scratch instead.
                    if (controller.ResumeVideoDownloadAsync(routeId) == false)
                        controller.RestartVideoDownloadAsync(routeId);
                    break;
                case RouteVideoDownloadStatus.Done:
                    // The controller publishes the selected route and pops back to the first
                    // screen.
                    controller.SelectRoute(routeId);
                    break;
                case RouteVideoDownloadStatus.Pausing:
                    break;
                case RouteVideoDownloadStatus.Cancelling:
                    break;
                default:
                    break;
            }
        }

        private void OnRightButtonClicked(int routeId)
        {
            RouteVideoDownloadStatus status = controller.GetDownloadStatus(routeId);
            switch (status)
            {
                case RouteVideoDownloadStatus.None:
                    break;
                case RouteVideoDownloadStatus.Running:
                    // A running download asks for confirmation before cancelling. Paused, failed
                    // and finished videos ask before deleting.
                    ShowCancelVideoDownloadDialog(routeId);
                    break;
                case RouteVideoDownloadStatus.Paused:
                    ShowDeleteVideoDialog(routeId);
                    break;
                case RouteVideoDownloadStatus.Cancelled:
                    // A cancelled download is deleted at once, with no dialog.
                    controller.DeleteVideo(routeId);
                    break;
                case RouteVideoDownloadStatus.Failed:
                    ShowDeleteVideoDialog(routeId);
                    break;
                case RouteVideoDownloadStatus.Done:
                    ShowDeleteVideoDialog(routeId);
                    break;
                case RouteVideoDownloadStatus.Pausing:
                    break;
                case RouteVideoDownloadStatus.Cancelling:
                    break;
                default:
                    break;
            }
        }

        #region Adapter

        /// <summary>
        /// One section only, which GetItemPath relies on by always using section 0.
        /// </summary>
        public int GetSectionCount(UIListView listView)
        {
            return 1;
        }

        public int GetRowCount(UIListView listView, int section)
        {
            if (Data == null) return 0;
            return Data.Count;
        }

        public UIListViewItem GetItem(UIListView listView, int section, int row)
        {
            // A recycled row is reused when the list offers one. Otherwise a new row is created
            // with the shared recycle id; AutoDestroy is set only on fresh rows.
            VideoListViewItem item = listView.GetRecycledItem(ItemRecycleId) as VideoListViewItem;
            if (item == null)
            {
                item = UIView.Create<VideoListViewItem>();
                item.RecycleId = ItemRecycleId;
                item.AutoDestroy = true;
            }
            // Alternating stripes: even rows (0, 2, 4) get Black25, odd rows stay clear.
            item.BackgroundColor = row % 2 == 1 ? Colors.Clear : Colors.Black25;

            RouteVideoInfo videoInfo = Data[row];
            // Status and progress are read from the controller on every build, so a recycled row
            // never keeps another video's state.
            RouteVideoDownloadStatus downloadStatus = controller.GetDownloadStatus(videoInfo.RouteId);
            RouteVideoDownloadProgress downloadProgress = controller.GetDownloadProgress(videoInfo.RouteId);

            item.SetName(videoInfo.Name);
            item.SetSize(GetSizeString(videoInfo.Size));
            item.SetQuality(GetQualityString(videoInfo.Quality));
            item.SetStatus(GetDownloadStatusString(downloadStatus));
            item.SetDownloadProgress((float)downloadProgress.Value);
            item.SetDownloadProgressActive(GetDownloadProgressActive(downloadStatus));

            item.SetLeftButtonText(GetLeftButtonText(downloadStatus));
            item.SetLeftButtonInteractable(GetLeftButtonInteractable(downloadStatus));
            // Assigned rather than added, so a recycled row drops its previous route's callback.
            // The lambda captures videoInfo, so the click uses this row's route ID.
            item.LeftButtonClicked = () =>
            {
                OnLeftButtonClicked(videoInfo.RouteId);
            };

            item.SetRightButtonText(GetRightButtonText(downloadStatus));
            item.SetRightButtonInteractable(GetRightButtonInteractable(downloadStatus));
            item.RightButtonClicked = () =>
            {
                OnRightButtonClicked(videoInfo.RouteId);
            };

            return item;
        }

        /// <summary>
        /// Rows are refreshed through UpdateDownloadStatus and UpdateDownloadProgress instead of
        /// here.
        /// </summary>
        public void UpdateItem(UIListView listView, int section, int row)
        {
        }

        public float GetItemHeight(UIListView listView, int section, int row)
        {
            return ItemHeight;
        }

        public UIRect GetHeader(UIListView listView, int section, out bool autoDestroy)
        {
            // No section header: the header is null and its height is zero.
            autoDestroy = false;
            return null;
        }

        public float GetHeaderHeight(UIListView listView, int section)
        {
            return 0;
        }

        #endregion

        #region Navigation

        private void UpdateNavigation()
        {
            // The graph is rebuilt from nothing each time, so nodes for rows that scrolled away or
            // for a closed dialog do not linger.
            navigation.Clear();

            // An open TwoButtonDialog among the children takes over navigation completely. The
            // list and close button are left out until it closes.
            TwoButtonDialog twoButtonDialog = GetComponentInChildren<TwoButtonDialog>();
            if (twoButtonDialog != null)
            {
                Node noButtonNode = navigation.Add(twoButtonDialog.MainButton.ButtonComponent);
                Node yesButtonNode = navigation.Add(twoButtonDialog.RightButton.ButtonComponent);

                noButtonNode.Right(yesButtonNode);
                yesButtonNode.Left(noButtonNode);

                // The main button gets default focus, so reaching the confirming right button
                // takes a deliberate move.
                navigation.Default = noButtonNode;
            }
            else
            {
                Node closeButtonNode = navigation.Add(titleView.CloseButton.ButtonComponent);

                var leftNodes = new List<Node>();
                var rightNodes = new List<Node>();
                foreach (VideoListViewItem item in videoListView.VisibleItems)
                {
                    Node leftNode = navigation.Add(item.leftButton.ButtonComponent);
                    Node rightNode = navigation.Add(item.rightButton.ButtonComponent);
                    leftNodes.Add(leftNode);
                    rightNodes.Add(rightNode);
                }

                // With no visible rows this is null, and null is what the close button gets as its
                // left and down neighbour.
                Node firstRightNode = rightNodes.FirstOrDefault();
                closeButtonNode.Left(firstRightNode).Down(firstRightNode);

                // Left buttons form a vertical column. The first row goes up to the close button,
                // the last passes null as its down neighbour, and right moves to the same row's
                // right button.
                for (int i = 0; i < leftNodes.Count; i++)
                {
                    Node up = (i > 0 ? leftNodes[i - 1] : closeButtonNode);
                    Node down = (i < leftNodes.Count - 1 ? leftNodes[i + 1] : null);
                    leftNodes[i].Up(up).Right(rightNodes[i]).Down(down);
                }
                for (int i = 0; i < rightNodes.Count; i++)
                {
                    Node up = (i > 0 ? rightNodes[i - 1] : closeButtonNode);
                    Node down = (i < rightNodes.Count - 1 ? rightNodes[i + 1] : null);
                    // Right buttons mirror the column and also move right to the close button. For
                    // example, with three rows, rightNodes[2] goes up to rightNodes[1], left to
                    // leftNodes[2] and down to null.
                    rightNodes[i].Left(leftNodes[i]).Up(up).Right(closeButtonNode).Down(down);
                }

                navigation.Default = closeButtonNode;
            }

            // Applied once, after every node and link has been added.
            navigation.UpdateTopology();
        }

        #endregion

        #region Factory

        public static VideoManagerScreenBase CreateScreen()
        {
            // Builds the screen through UIScreen.CreateScreen, with the desktop and mobile
            // subclasses as the concrete types it can choose between.
            return UIScreen.CreateScreen<VideoManagerScreenBase, VideoManagerScreenDesktop, VideoManagerScreenMobile, VideoManagerScreenDesktop>();
        }

        #endregion
    }
}
