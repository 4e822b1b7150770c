/*
 * A dialog view with optional title and message labels, created on first set, and one button per
 * added DialogAction that runs the action's delegate when clicked. SetPreferredSize first trims
 * the labels to their text. When MaxWidth is positive it narrows them to fit, then sizes the
 * buttons and derives width and height from content, insets and spacing. LayoutChildren stacks the
 * title, message and button row from the top, centred and separated by Spacing.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections.Generic;

namespace PeldaRia.UI.Dialogs
{
    /// <summary>
    /// An immutable pairing of a button title, style and click delegate.
    /// </summary>
    public class DialogAction
    {
        public string Title { get; }
        public DialogActionStyle Style { get; }
        public Action Action { get; }

        public DialogAction(string title, DialogActionStyle style, Action action)
        {
            Title = title;
            Style = style;
            Action = action;
        }
    }

    public class UIDialog : UIView
    {
        /// <summary>
        /// The same 16 is used for the insets on every side and the gap between parts.
        /// </summary>
        private const int DefaultSpacing = 16;
        private static readonly Insets DefaultInsets = new Insets(DefaultSpacing);

        protected readonly List<DialogAction> actions = new List<DialogAction>();
        protected readonly List<UIButton> buttons = new List<UIButton>();

        protected UILabel titleLabel;
        protected UILabel messageLabel;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Color.gray;

            Insets = DefaultInsets;
            Spacing = DefaultSpacing;
            // 0 means no limit; both SetPreferredSize and AdjustWidth test for it.
            MaxWidth = 0; // don't limit max width
        }

        public Insets Insets { get; set; }
        public float Spacing { get; set; }
        public float MaxWidth { get; set; }

        public void SetTitle(string text)
        {
            if (titleLabel == null)
            {
                titleLabel = CreateTitleLabel();
            }
            titleLabel.Text = text;
        }

        public void SetMessage(string text)
        {
            if (messageLabel == null)
            {
                messageLabel = CreateMessageLabel();
            }
            messageLabel.Text = text;
        }

        /// <summary>
        /// The button and action lists grow together, so the same index refers to a button and its
        /// action.
        /// </summary>
        public virtual void AddAction(DialogAction action)
        {
            UIButton button = CreateButton(action);
            buttons.Add(button);
            actions.Add(action);
        }

        public virtual void SetPreferredSize()
        {
            if (titleLabel != null)
            {
                titleLabel.TrimSize();
            }
            if (messageLabel != null)
            {
                messageLabel.TrimSize();
            }

            if (MaxWidth > 0)
            {
                if (titleLabel != null)
                {
                    // Re-trims only labels wider than the space left inside MaxWidth. With
                    // MaxWidth 300 and horizontal insets totalling 32, a 400-wide message is
                    // re-trimmed to 268.
                    if (titleLabel.Width + Insets.leftRight > MaxWidth)
                    {
                        titleLabel.TrimSize(MaxWidth - Insets.leftRight);
                    }
                }
                if (messageLabel != null)
                {
                    if (messageLabel.Width + Insets.leftRight > MaxWidth)
                    {
                        messageLabel.TrimSize(MaxWidth - Insets.leftRight);
                    }
                }
            }

            foreach (UIButton button in buttons)
            {
                button.SetPreferredWidth();
            }

            AdjustWidth();
            AdjustHeight();
        }

        /// <summary>
        /// The widest of the title, the message and the whole button row, plus horizontal insets.
        /// </summary>
        private float GetMaxWidth()
        {
            float maxWidth = 0;

            if (titleLabel != null && titleLabel.Width > maxWidth)
            {
                maxWidth = titleLabel.Width;
            }
            if (messageLabel != null && messageLabel.Width > maxWidth)
            {
                maxWidth = messageLabel.Width;
            }
            float buttonsWidth = GetButtonsWidth();
            if (buttonsWidth > maxWidth)
            {
                maxWidth = buttonsWidth;
            }

            return maxWidth + Insets.leftRight;
        }

        /// <summary>
        /// The button widths plus Spacing between neighbours; buttons 80 and 100 wide with spacing
        /// 16 give 196.
        /// </summary>
        private float GetButtonsWidth()
        {
            if (buttons.Count == 0)
            {
                return 0;
            }

            return buttons.Sum(b => b.Width) + (buttons.Count - 1) * Spacing;
        }

        /// <summary>
        /// The content width, clamped to MaxWidth when a limit is set.
        /// </summary>
        private void AdjustWidth()
        {
            if (MaxWidth == 0)
            {
                Width = GetMaxWidth();
            }
            else
            {
                Width = Math.Min(GetMaxWidth(), MaxWidth);
            }
        }

        /// <summary>
        /// Spacing is added only between parts that exist. Insets of 32, a title of 20, a message
        /// of 40 and buttons up to 30 high give 32 + 20 + 16 + 40 + 16 + 30 = 154.
        /// </summary>
        protected virtual void AdjustHeight()
        {
            float height = Insets.topBottom;
            bool hasContent = false;

            if (titleLabel != null)
            {
                height += titleLabel.Height;
                hasContent = true;
            }
            if (messageLabel != null)
            {
                if (hasContent)
                {
                    height += Spacing;
                }
                height += messageLabel.Height;
                hasContent = true;
            }
            if (buttons.Count > 0)
            {
                if (hasContent)
                {
                    height += Spacing;
                }

                height += buttons.Max(b => b.Height);
            }

            Height = height;
        }

        /// <summary>
        /// Sets the field as well as returning the label, so SetTitle's assignment stores the same
        /// object.
        /// </summary>
        protected virtual UILabel CreateTitleLabel()
        {
            titleLabel = Create<UILabel>(transform);
            titleLabel.name = "titleLabel";
            return titleLabel;
        }

        protected virtual UILabel CreateMessageLabel()
        {
            messageLabel = Create<UILabel>(transform);
            messageLabel.name = "messageLabel";
            return messageLabel;
        }

        protected virtual UIButton CreateButton(DialogAction action)
        {
            UIButton button = Create<UIButton>(transform);
            button.name = action.Title + "Button";
            button.Label.Text = action.Title;
            // The delegate is read and called at click time.
            button.OnClick.AddListener(() => { action.Action(); });
            return button;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float top = Insets.top;

            if (titleLabel != null)
            {
                titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, top, 0, 0);
                top = titleLabel.Bottom + Spacing;
            }
            if (messageLabel != null)
            {
                messageLabel.Layout(0.5f, 0, 0.5f, 0, 0, top, 0, 0);
                top = messageLabel.Bottom + Spacing;
            }
            if (buttons.Count > 0)
            {
                // The row is at least as wide as the inner width, so the buttons spread across the
                // dialog. With width 300, insets 32 and 196 of buttons, the row is 268 wide and
                // starts at left 16.
                float buttonsWidth = Mathf.Max(GetButtonsWidth(), Width - Insets.leftRight);
                float left = (Width - buttonsWidth) / 2f;
                HorizontalLayout.LayoutGroup(buttons, new Rect(left, top, buttonsWidth, buttons.Max(b => b.Height)));
            }
        }
    }
}
