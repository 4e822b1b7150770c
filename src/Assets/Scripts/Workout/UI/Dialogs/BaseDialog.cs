/*
 * Styles the workout dialogs with fixed insets, 32-unit spacing, a 429-unit maximum width, a
 * rounded surface background and a thin border. The workout factories restyle the title, message
 * and buttons. A dialog accepts at most two actions. In layout, the title sits at the top-left
 * inset and the message goes below it, or at the top inset when there is no title. Escape is
 * blocked by default, and OnEscape does nothing unless overridden.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.UI.Events;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.Dialogs
{
    public class BaseDialog : UIDialog, IEscapeHandler
    {
        private static readonly Insets DefaultInsets = new Insets(32f, 36f, 32f, 32f);
        private const int DefaultSpacing = 32;
        private const float DefaultMaxWidth = 429f;
        private const int DefaultBorderWidth = 1;

        public virtual bool BlockEscape => true;

        protected override void Initialize()
        {
            base.Initialize();
            Insets = DefaultInsets;
            Spacing = DefaultSpacing;
            MaxWidth = DefaultMaxWidth;
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16f);
            BorderColor = Colors.Workouts.White16;
            BorderWidth = DefaultBorderWidth;
        }

        public override void AddAction(DialogAction action)
        {
            // Adding a third action throws, so callers are limited to two buttons.
            if (actions.Count >= 2)
                throw new ArgumentOutOfRangeException("Maximum amount of actions is limited to 2 for now");

            base.AddAction(action);
        }

        protected override UILabel CreateTitleLabel()
        {
            var label = base.CreateTitleLabel();
            LabelFactory.Workouts.SetDialogTitleStyle(label);
            return label;
        }

        protected override UILabel CreateMessageLabel()
        {
            var label = base.CreateMessageLabel();
            LabelFactory.Workouts.SetDialogMessageStyle(label);
            return label;
        }

        protected override UIButton CreateButton(DialogAction action)
        {
            var button = base.CreateButton(action);
            ButtonFactory.Workouts.SetDialogButtonStyle(button, action.Style);
            return button;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (titleLabel != null)
            {
                titleLabel.Position = new Vector2(Insets.left, Insets.top);
            }

            if (messageLabel != null)
            {
                messageLabel.Left = Insets.left;
                messageLabel.Top = titleLabel == null ? Insets.top : titleLabel.Bottom + Spacing;
            }

            // buttons[i] is treated as the button for actions[i], so each button is placed
            // according to its own action's style.
            for (var i = 0; i < actions.Count; i++)
            {
                if (actions[i].Style == DialogActionStyle.Cancel)
                {
                    // Cancel-style buttons are placed with the left and bottom insets as margins;
                    // all other buttons use the right and bottom insets.
                    buttons[i].Layout(
                        0f, 1f,
                        0f, 1f,
                        Insets.left, 0f,
                        0f, Insets.bottom);
                    continue;
                }

                buttons[i].Layout(
                    1f, 1f,
                    1f, 1f,
                    0f, 0f,
                    Insets.right, Insets.bottom);
            }
        }

        /// <summary>
        /// Empty by default, so subclasses can add escape handling here.
        /// </summary>
        public virtual void OnEscape()
        {
        }
    }
}
