/*
 * Exception that carries a FailReason and a separate localized description in addition to the
 * message passed to the base Exception.
 */
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.WorkoutDetail {
    public class EnterWorkoutException : Exception {
        public string LocalizedDescription { get; }
        public FailReason Reason { get; }

        public EnterWorkoutException(FailReason reason, string message, string localizedDescription)
            : base(message) {
                Reason = reason;
            LocalizedDescription = localizedDescription;
        }
    }
}
