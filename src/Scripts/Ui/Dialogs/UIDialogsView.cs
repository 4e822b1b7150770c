/*
 * Hosts dialogs in two ways. A modal dialog sits inside its own overlay view tinted with
 * ModalOverlayColor; a non-modal dialog is parented here directly. Showing a dialog already shown,
 * or hiding one not shown, does nothing; otherwise completed runs immediately and a layout pass is
 * flagged. Layout stacks the non-modal dialogs as a centred column 20 apart, then brings each
 * modal overlay to the front, stretches it over this view and centres its dialog in it.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

namespace PeldaRia.UI.Dialogs
{
    public class UIDialogsView : UIView
    {
        private const int Spacing = 20;

        private readonly List<UIDialog> modalDialogs = new List<UIDialog>();
        private readonly List<UIDialog> nonModalDialogs = new List<UIDialog>();

        public Color ModalOverlayColor { get; set; } = new Color(0, 0, 0, 0.8f);

        protected override void Initialize()
        {
            base.Initialize();
            
            // This view's own graphic does not catch pointer hits, so input passes to what lies
            // under it except where dialogs or overlays are.
            RaycastTarget = false;
        }

        public virtual void ShowDialog(UIDialog dialog, bool modal, Action completed = null)
        {
            if (modalDialogs.Contains(dialog) || nonModalDialogs.Contains(dialog))
            {
                return;
            }

            if (modal)
            {
                dialog.Parent = CreateModalOverlay().transform;
                modalDialogs.Add(dialog);
            }
            else
            {
                dialog.Parent = transform;
                nonModalDialogs.Add(dialog);
            }

            completed?.Invoke();
            NeedsLayoutChildren = true;
        }

        public virtual void HideDialog(UIDialog dialog, Action completed = null)
        {
            if (!modalDialogs.Contains(dialog) && !nonModalDialogs.Contains(dialog))
            {
                return;
            }
            bool isModal = modalDialogs.Contains(dialog);
            if (isModal)
            {
                // The modal dialog's parent is its overlay, which is destroyed along with it.
                Destroy(dialog.Parent.gameObject);
            }
            Destroy(dialog.gameObject);

            if (isModal)
            {
                modalDialogs.Remove(dialog);
            }
            else
            {
                nonModalDialogs.Remove(dialog);
            }

            completed?.Invoke();
            NeedsLayoutChildren = true;
        }

        private UIView CreateModalOverlay()
        {
            UIView overlay = Create<UIView>(transform);
            overlay.name = "overlay";
            overlay.BackgroundColor = ModalOverlayColor;
            return overlay;
        }

        /// <summary>
        /// The sum of the dialog heights plus gaps; heights 100 and 150 give 100 + 150 + 20 = 270.
        /// </summary>
        private float GetNonModalDialogsHeight()
        {
            if (nonModalDialogs.Count == 0)
            {
                return 0;
            }

            float height = 0;

            foreach (UIDialog dialog in nonModalDialogs)
            {
                height += dialog.Height;
            }

            height += (nonModalDialogs.Count - 1) * Spacing;
            return height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Starts so that the stack is vertically centred: a height of 800 and a stack of 270
            // give top 265.
            float top = (Height - GetNonModalDialogsHeight()) / 2f;

            foreach (UIDialog dialog in nonModalDialogs)
            {
                dialog.CenterX = CenterX;
                dialog.Top = top;
                top = dialog.Bottom + Spacing;
            }

            foreach (UIDialog dialog in modalDialogs)
            {
                // Each overlay is raised in the order the dialogs were shown, so the most recent
                // modal ends up on top.
                dialog.Parent.SetAsLastSibling();

                dialog.ParentRect.Size = Size;
                dialog.ParentRect.Position = Vector2.zero;

                dialog.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
        }
    }
}
