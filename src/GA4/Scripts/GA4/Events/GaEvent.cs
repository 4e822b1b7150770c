/*
 * Holds a named analytics event and its parameters; setting the same parameter again replaces its
 * value.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Analytics.GoogleAnalytic {
    public class GaEvent {
        public string Name { get; }
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public GaEvent(string name) {
            Name = name;
        }

        public void SetEventParam(string name, object value) {
            Parameters[name] = value;
        }
    }
}
