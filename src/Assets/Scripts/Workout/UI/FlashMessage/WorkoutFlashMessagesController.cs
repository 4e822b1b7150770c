/*
 * Stacks flash messages inside a child rect that slides up from the bottom of this object's
 * RectTransform. Showing a message places it below the last one, grows the container and animates
 * the container into view. Hiding a message fades it out, marks it inactive and animates the
 * messages listed before it to their new positions. SetPositionAndLayout then destroys the
 * inactive messages, resizes and re-anchors the container, and restacks the rest from the top
 * down. Heights and target positions count only active messages until that cleanup removes the
 * others.
 */
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Workout.FlashMessage
{
    public class WorkoutFlashMessagesController : MonoBehaviourWithLog
    {
        private const int BottomOffset = 24;
        private const int Spacing = 16;

        /// <summary>
        /// Kept in display order from top to bottom; inactive entries stay here until
        /// RemoveInactiveMessages.
        /// </summary>
        private readonly List<WorkoutFlashMessage> displayedMessages = new List<WorkoutFlashMessage>();
        private UIRect messagesRect;

        private void Awake()
        {
            messagesRect = UIRect.Create<UIRect>(transform);
        }

        public void ShowFlashMessage(WorkoutFlashMessage message)
        {
            message.TrimSize();
            message.Parent = messagesRect.transform;
            // The first message sits at the top of the container, and each later one goes Spacing
            // below the previous one.
            message.Top = displayedMessages.Count > 0 ? displayedMessages.Last().Bottom + Spacing : 0f;
            displayedMessages.Add(message);
            messagesRect.Size = new Vector2(GetComponent<RectTransform>().rect.width, GetHeight());
            message.CenterX = messagesRect.CenterX;

            ShowAnimation();
        }

        public void HideFlashMessage(WorkoutFlashMessage message)
        {
            message.SetAlphaAnimated(0f, 0.3f, () => {
                message.Active = false;
                // IndexOf runs after the fade, while the message is still listed, so it returns
                // the message's position.
                AnimateMessages(displayedMessages.IndexOf(message));
            });
        }

        private void AnimateMessages(int startIndex)
        {
            // When nothing is listed before the hidden message there is nothing to animate, so the
            // layout is rebuilt at once.
            if (startIndex - 1 < 0)
            {
                SetPositionAndLayout();
                return;
            }

            for (var i = startIndex - 1; i >= 0; i--)
            {
                var m = displayedMessages[i];
                // The target y is measured up from the container bottom. For example, container
                // height 200, message height 40 and one active 40-high message after it give 200 -
                // 40 - (24 + 40 + 16) = 80. Each animation calls SetPositionAndLayout when it
                // finishes.
                m.SetPositionAnimated(new Vector2(messagesRect.Width / 2f - m.Width / 2f, messagesRect.Height - m.Height - GetMessageTargetPositionY(i)), 0.3f, () => {
                    SetPositionAndLayout();
                });
            }
        }

        private float GetMessageTargetPositionY(int messageIndex)
        {
            float position = BottomOffset;
            // Adds the height plus Spacing of each active message after the given index to the
            // BottomOffset base.
            for (var i = displayedMessages.Count - 1; i > messageIndex; i--)
            {
                if (displayedMessages[i].Active)
                {
                    position += displayedMessages[i].Height + Spacing;
                }
            }
            return position;
        }

        public void SetPositionAndLayout()
        {
            RemoveInactiveMessages();
            // The container takes this object's width, and its bottom is aligned to this object's
            // height.
            messagesRect.Size = new Vector2(GetComponent<RectTransform>().rect.width, GetHeight());
            messagesRect.Left = 0f;
            messagesRect.Bottom = GetComponent<RectTransform>().rect.height;
            LayoutMessages();
        }

        private void RemoveInactiveMessages()
        {
            // ToList copies the matches first, so removing from displayedMessages inside the loop
            // is allowed.
            displayedMessages.Where(m => !m.Active).ToList().ForEach(m => {
                displayedMessages.Remove(m);
                Destroy(m.gameObject);
            });
        }

        private void LayoutMessages()
        {
            if (displayedMessages.Count == 0) return;

            var y = 0f;
            for (var i = 0; i < displayedMessages.Count; i++)
            {
                displayedMessages[i].CenterX = messagesRect.CenterX;
                displayedMessages[i].Top = y;
                y = displayedMessages[i].Bottom + Spacing;
            }
        }

        private void ShowAnimation()
        {
            // Moves the container to y = this object's height minus the stack height; for example,
            // a 100-high stack in a 600-high area goes to y 500.
            messagesRect.SetPositionAnimated(
                new Vector2(messagesRect.Position.x, -(GetHeight() - GetComponent<RectTransform>().rect.height)), 0.3f);
        }

        private float GetHeight()
        {
            if (displayedMessages.Count == 0) return 0f;

            var verticalInsets = 0f;
            // Sums the active message heights, adds Spacing for each gap between listed messages,
            // and adds BottomOffset. For example, two active 40-high messages give 40 + 40 + 16 +
            // 24 = 120.
            var height = verticalInsets +
                         displayedMessages.Where(m => m.Active).Sum(m => m.Height) +
                         Spacing * (displayedMessages.Count - 1) +
                         BottomOffset * 1;

            return height;
        }
    }
}
