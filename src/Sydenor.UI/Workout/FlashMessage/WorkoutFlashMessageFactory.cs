/*
 * Builds WorkoutFlashMessage views of one of three severities, with or without an action button,
 * by creating the view and passing the arguments to its Set method. The returned message is not
 * shown yet; the caller still calls Show.
 */
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.FlashMessage
{
    public static class WorkoutFlashMessageFactory
    {
        /// <summary>
        /// Each call creates a new view; a null buttonText leaves its button hidden.
        /// </summary>
        private static WorkoutFlashMessage Create(
            FlashMessageType messageType,
            string text,
            string buttonText = null,
            Action buttonClickAction = null)
        {
            WorkoutFlashMessage flashMessage = UIView.Create<WorkoutFlashMessage>();
            flashMessage.Set(messageType, text, buttonText, buttonClickAction);
            return flashMessage;
        }

        /// <summary>
        /// The overloads without a button give messages that hide after the timeout; the button
        /// overloads give messages that stay until clicked.
        /// </summary>
        public static WorkoutFlashMessage CreateInfo(string text)
        {
            return Create(FlashMessageType.Info, text);
        }

        public static WorkoutFlashMessage CreateInfo(string text, string buttonText, Action buttonAction)
        {
            return Create(FlashMessageType.Info, text, buttonText, buttonAction);
        }

        public static WorkoutFlashMessage CreateWarning(string text)
        {
            return Create(FlashMessageType.Warning, text);
        }

        public static WorkoutFlashMessage CreateWarning(string text, string buttonText, Action buttonAction)
        {
            return Create(FlashMessageType.Warning, text, buttonText, buttonAction);
        }

        public static WorkoutFlashMessage CreateError(string text)
        {
            return Create(FlashMessageType.Error, text);
        }

        public static WorkoutFlashMessage CreateError(string text, string buttonText, Action buttonAction)
        {
            return Create(FlashMessageType.Error, text, buttonText, buttonAction);
        }
    }
}
