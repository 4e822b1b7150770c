/*
 * Hosts dialogs as children of an inner rect, stacked by a vertical layout group that centers them
 * 20 apart. Each frame Update compares the child count with the last seen count to raise
 * NumberOfDialogsChanged. While a modal dialog is shown, the view catches raycasts and darkens the
 * background, and it shows a round close button if AllowsCloseOfOverlay is set. The close button
 * removes the dialogs one per frame. Lookups by type and by index read the rect's children
 * directly, so there is no separate list to keep in sync.
 */
using System;
using System.Collections;
using PeldaRia.UI;
using System.Collections.Generic;
using Sydenor.UI;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Dialog
{
    public class DialogsView : UIView
    {
        private VerticalLayoutGroup layout;
        private UIRect dialogsRect;
        private int displayedDialogs = 0;

        public UIButton CloseButton { get; private set; }

        public Action NumberOfDialogsChanged { get; set; }
        
        public bool IsModalDialogDisplayed { 
            get
            {
                // True as soon as one child dialog is modal; false when there are no children.
                for (int i = 0; i < dialogsRect.transform.childCount; i++)
                {
                    BaseDialog d = GetDialog(i);
                    if (d.Modal)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        
        public bool AllowsCloseOfOverlay { get; set; }

        public bool IsAnyDialogDisplayed
        {
            get { return dialogsRect.transform.childCount > 0; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            dialogsRect = Create<UIRect>(transform);
            layout = dialogsRect.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 20;
            layout.childAlignment = TextAnchor.MiddleCenter;
            // The group does not resize children, so each dialog keeps the size it took from
            // GetDialogSize.
            layout.childControlHeight = false;
            layout.childControlWidth = false;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;

            CloseButton = ButtonFactory.Create(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = "CloseButton";
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(25, 25);
            CloseButton.Icon = UnityEngine.Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            CloseButton.OnClick.AddListener(() =>
                {
                    StartCoroutine(HideAllDialogs());
                    return;
                });
        }

        protected override void Update()
        {
            base.Update();
            // Because the count is polled, the callback fires once per changed frame, even when
            // several dialogs were added in that frame.
            if (displayedDialogs != dialogsRect.transform.childCount)
            {
                displayedDialogs = dialogsRect.transform.childCount;
                NumberOfDialogsChanged?.Invoke();
            }
            RaycastTarget = IsModalDialogDisplayed;
            CloseButton.Active = IsModalDialogDisplayed && AllowsCloseOfOverlay;
            BackgroundColor = IsModalDialogDisplayed ? Colors.Black90 : Colors.Clear;
        }

        public T ShowDialog<T>() where T : BaseDialog
        {
            T instance = Create<T>(dialogsRect.transform);
            return instance;
        }

        private IEnumerator HideAllDialogs()
        {
            // Hides the first dialog and waits a frame; the deferred Destroy has then removed the
            // child, so the next pass reaches the following dialog.
            while (IsAnyDialogDisplayed)
            {
                GetDialog(0).Hide();
                yield return null;
            }
        }
        
        public void HideDialog<T>() where T : BaseDialog
        {
            T d = GetDialog<T>();
            if (d != null)
            {
                d.Hide();
            }
        }

        public T GetDialog<T>() where T : BaseDialog
        {
            // Returns the first match in hierarchy order or null, so HideDialog closes only one
            // dialog of that type.
            return dialogsRect.transform.GetComponentInChildren<T>();
        }

        public bool IsDialogDisplayed<T>() where T : BaseDialog
        {
            return dialogsRect.transform.GetComponentInChildren<T>() != null;
        }

        public int GetDialogsCount()
        {
            return dialogsRect.transform.childCount;
        }

        public BaseDialog GetDialog(int i)
        {
            // An index at or beyond the child count gives null instead of throwing.
            if (i >= dialogsRect.transform.childCount)
            {
                return null;
            }

            return dialogsRect.transform.GetChild(i).GetComponent<BaseDialog>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogsRect.Size = Size;
            
            CloseButton.Layout(1, 0, 1, 0, 0, 20, 20, 0);
        }
    }
}
