namespace Sydenor.UI.Dialog
{
    using Factories;
    using PeldaRia.UI;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;
    using Backtrace.Unity;

    /// <summary>
    /// View for all dialogs. A dialog can be an overlay, a window or the actual content of the application. If a
    /// dialog was normal, it will be visible and this view will be hidden (not raycast target). When the dialog is
    /// modal, the dialog is visible and this view works as an overlay.
    /// </summary>
    public class DialogsView : UIView
    {
        private VerticalLayoutGroup layout;
        private UIRect dialogsRect;
        /// <summary>
        /// Last seen child count, compared every frame so a change raises NumberOfDialogsChanged.
        /// </summary>
        private int displayedDialogs;

        /// <summary>
        /// Gets the close dialog button.
        /// </summary>
        public UIButton CloseButton { get; private set; }

        /// <summary>
        /// Gets or sets the action to run when the number of displayed dialogs changed.
        /// </summary>
        public System.Action NumberOfDialogsChanged { get; set; }

        /// <summary>
        /// Gets a value indicating whether any modal dialog was displayed.
        /// </summary>
        public bool IsModalDialogDisplayed
        {
            get
            {
                // Every child of dialogsRect must carry a BaseDialog. For a child without one,
                // GetDialog returns null.
                for (int i = 0; i < dialogsRect.transform.childCount; i++)
                {
                    var dialog = GetDialog(i);
                    if (dialog.Modal)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets if the overlays allow close on overlay/background click
        /// </summary>
        public bool AllowsCloseOfOverlay { get; set; }

        /// <summary>
        /// Gets a value indicating whether any dialog is displayed.
        /// </summary>
        public bool IsAnyDialogDisplayed
        {
            get
            {
                // Counts dialogs already hidden this frame, because Destroy is deferred.
                return dialogsRect.transform.childCount > 0;
            }
        }

        /// <summary>
        /// Initialize the view.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // Dialogs live in their own rect, apart from CloseButton, so child counts and indexes
            // see only dialogs.
            dialogsRect = UIRect.Create<UIRect>(transform);

            // Stacks dialogs centered with 20 between them. Control and expand are off, so each
            // dialog keeps its own size.
            layout = dialogsRect.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 20;
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.childControlHeight = false;
            layout.childControlWidth = false;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;

            CloseButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(25, 25);
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            // Runs as a coroutine because hiding needs a frame per dialog to take effect.
            CloseButton.OnClick.AddListener(() => StartCoroutine(HideAllDialogs()));
        }

        /// <summary>
        /// Update logic of the dialog.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            // Changes are polled, so the event fires up to a frame late and once per net change. A
            // dialog added and removed within one frame fires nothing.
            if (displayedDialogs != dialogsRect.transform.childCount)
            {
                displayedDialogs = dialogsRect.transform.childCount;
                NumberOfDialogsChanged?.Invoke();
            }

            // With no modal dialog the view takes no raycasts, so clicks reach the content behind
            // it.
            RaycastTarget = IsModalDialogDisplayed;
            CloseButton.Active = IsModalDialogDisplayed && AllowsCloseOfOverlay;
            BackgroundColor = IsModalDialogDisplayed ? Colors.Black90 : Colors.Clear;
        }

        /// <summary>
        /// Shows the dialog of the specified type and returns it.
        /// </summary>
        public T ShowDialog<T>() where T : BaseDialog
        {
            // A new dialog is added as the last child, so index 0 is always the oldest.
            return UIRect.Create<T>(dialogsRect.transform);
        }

        /// <summary>
        /// Hide all dialogs (use this method if there is a modal dialog displayed.
        /// </summary>
        private IEnumerator HideAllDialogs()
        {
            // Child 0 stays in place until the frame ends, so each pass yields a frame. Three
            // dialogs take three frames.
            while (IsAnyDialogDisplayed)
            {
                GetDialog(0).Hide();
                yield return null;
            }
        }

        /// <summary>
        /// Hides the only one dialog of the specified type.
        /// </summary>
        public void HideDialog<T>() where T : BaseDialog
        {
            // Only the first dialog of type T is hidden. Any others of that type remain.
            var dialog = GetDialog<T>();
            if (null != dialog)
                dialog.Hide();
        }

        /// <summary>
        /// Gets the first dialog of the specified type or null if no such dialog is now displayed.
        /// </summary>
        public T GetDialog<T>() where T : BaseDialog
        {
            // Searches dialogsRect and all its descendants and skips inactive objects. Returns
            // null when nothing matches.
            return dialogsRect.transform.GetComponentInChildren<T>();
        }

        /// <summary>
        /// Checks whether a dialog is being displayed.
        /// </summary>
        public bool IsDialogDisplayed<T>() where T : BaseDialog
        {
            return dialogsRect.transform.GetComponentInChildren<T>() != null;
        }

        /// <summary>
        /// Gets the number of dialogs.
        /// </summary>
        public int GetDialogsCount() => dialogsRect.transform.childCount;

        /// <summary>
        /// Gets the dialog at the specified index.
        /// </summary>
        public BaseDialog GetDialog(int i)
        {
            // An index past the end returns null instead of throwing.
            if (i >= dialogsRect.transform.childCount)
                return null;

            return dialogsRect.transform.GetChild(i).GetComponent<BaseDialog>();
        }

        /// <summary>
        /// Layout the children.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            dialogsRect.Size = Size;

            // Close button is parented to the UIView directly:
            CloseButton.Layout(1, 0, 1, 0, 0, 20, 20, 0);
        }
    }
}
