/*
 * Slides flash messages in and out at the top or bottom edge of this object's RectTransform. A
 * shown message is parented here, stretched to the controller's width, given its preferred height
 * and placed at its hidden position. It is then animated over 0.3 seconds to its shown position.
 * The tracked list stops the same message being shown twice. When the rect is resized, tracked
 * messages are re-sized and snapped to their shown positions.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI.FlashMessage;
using UnityEngine;

using PeldaRia.Logging;

namespace PeldaRia.UI.Controller
{
    public class FlashMessagesController : MonoBehaviourWithLog
    {
        private RectTransform rectTransform;
        private List<UIFlashMessage> messages;

        /// <summary>
        /// ShowFlashMessage and the size properties rely on these fields, so messages can only be
        /// shown after Awake has run.
        /// </summary>
        protected virtual void Awake ()
        {
            rectTransform = GetComponent<RectTransform>();
            messages = new List<UIFlashMessage>();
        }

        protected float Width { get { return rectTransform.rect.size.x; } }
        protected float Height { get { return rectTransform.rect.size.y; } }

        public void ShowFlashMessage(UIFlashMessage message)
        {
            if (messages.Contains(message))
            {
                return;
            }

            message.Parent = transform;

            // A positive timeout schedules the hide; otherwise the message stays until hidden
            // explicitly.
            if (message.Timeout > 0)
            {
                message.HideAfter(message.Timeout);
            }

            message.Width = Width;
            message.SetPrefferedHeight();

            message.Position = GetPosition(message, false);
            message.SetPositionAnimated(GetPosition(message, true), 0.3f);
            message.NeedsLayoutChildren = true;
            message.LayoutChildrenIfNeeded();

            messages.Add(message);
        }

        public void HideFlashMessage(UIFlashMessage message)
        {
            // Slides the message back to its hidden position, then destroys and untracks it in the
            // animation callback.
            message.SetPositionAnimated(GetPosition(message, false), 0.3f, () => { DestroyFlashMessage(message); });
        }

        protected void DestroyFlashMessage(UIFlashMessage message)
        {
            // Unity's overloaded null check also treats an already destroyed object as null.
            if (message.gameObject != null)
            {
                Destroy(message.gameObject);
            }
            messages.Remove(message);
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
            LayoutFlashMessages();
        }

        protected void LayoutFlashMessages()
        {
            foreach (UIFlashMessage message in messages)
            {
                message.Width = Width;
                message.SetPrefferedHeight();
                message.Position = GetPosition(message, true);
            }
        }

        /// <summary>
        /// The y axis grows downward here. Top messages show at 0 and hide at −height, above the
        /// edge. Bottom messages show at Height − height and hide at Height: a 60-high message in
        /// an 800-high area shows at 740 and hides at 800.
        /// </summary>
        private Vector2 GetPosition(UIFlashMessage message, bool show = true)
        {
            if (message.Location == FlashMessageLocation.Top)
            {
                return new Vector2(0, show ? 0 : -message.Height);
            }
            else
            {
                return new Vector2(0, show ? Height - message.Height : Height);
            }
        }
    }
}
