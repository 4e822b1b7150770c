/*
 * Base class for fluent event builders. A subclass passes its event name to the constructor and
 * adds parameters through SetEventParam, which returns the builder for chaining. Build returns the
 * same GaEvent instance every time.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic
{
    public abstract class GaEventBuilder
    {
        private GaEvent Event { get; }

        protected GaEventBuilder(string eventName) {
            Event = new GaEvent(eventName);
        }

        protected GaEventBuilder SetEventParam(string name, object value) {
            Event.SetEventParam(name, value);
            return this;
        }

        public GaEvent Build() {
            return Event;
        }
    }
}
