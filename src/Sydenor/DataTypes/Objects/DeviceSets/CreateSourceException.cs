/*
 * Exception type that only forwards a message to the base Exception.
 */
using System;

namespace Sydenor.Backend.DeviceSet {
    public class CreateSourceException : Exception {
        public CreateSourceException(string message) : base(message) {
        }
    }
}
