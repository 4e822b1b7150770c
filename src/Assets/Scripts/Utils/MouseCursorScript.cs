/*
 * Hides the mouse cursor after 10 seconds without pointer movement and shows it again on the next
 * movement. Each frame, Update compares the pointer with the last seen coordinates and stamps the
 * UTC tick time of any change. The component removes itself when no mouse is present, and on
 * removal it makes the cursor visible again if a mouse exists.
 */
using System;
using fastJSON;
using JetBrains.Annotations;
using NLog;
using NLog.Fluent;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.Utils
{
    public class MouseCursorScript : MonoBehaviourWithLog
    {
        private const float TimeoutSeconds = 10;

        /// <summary>
        /// Starting at float.MinValue makes the first Update see any real position as a change, so
        /// it records a movement at once.
        /// </summary>
        private float lastPositionX = float.MinValue, lastPositionY = float.MinValue;
        private bool cursorVisible = true;
        /// <summary>
        /// UTC ticks of the last detected movement; this stays long.MinValue only until the first
        /// frame.
        /// </summary>
        private long lastMouseMovement = long.MinValue;
        private bool mouseMoved;

        private void Update()
        {
            if (!Input.mousePresent)
            {
                Destroy(this);
                return;
            }

            var mousePosition = Input.mousePosition;
            mouseMoved = false;

            if (mousePosition.x != lastPositionX)
            {
                lastPositionX = mousePosition.x;
                mouseMoved = true;
            }

            if (mousePosition.y != lastPositionY)
            {
                lastPositionY = mousePosition.y;
                mouseMoved = true;
            }

            if (mouseMoved)
            {
                lastMouseMovement = DateTime.UtcNow.Ticks;
                if (!cursorVisible)
                {
                    cursorVisible = true;
                    Cursor.visible = true;
                    log.Info("Show cursor");
                }
            }
            else
            {
                // The cursor stays visible while under 10 s (100,000,000 ticks) have passed since
                // the last movement, e.g. moved at tick T, it is hidden on the first still frame
                // at or after T + 100,000,000.
                var cursorShouldBeVisible = lastMouseMovement + TimeSpan.FromSeconds(TimeoutSeconds).Ticks > DateTime.UtcNow.Ticks;
                if (cursorVisible != cursorShouldBeVisible)
                {
                    log.Info("Hide cursor");
                    cursorVisible = false;
                    Cursor.visible = false;
                }
            }
        }

        private void OnDestroy()
        {
            // When the component removed itself because no mouse was present, this check skips
            // touching the cursor.
            if (Input.mousePresent)
            {
                Cursor.visible = true;
            }
        }
    }
}
