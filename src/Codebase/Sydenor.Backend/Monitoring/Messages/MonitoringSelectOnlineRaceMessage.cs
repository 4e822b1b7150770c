/*
 * Carries the chosen online race's EventData, set once through the constructor.
 */
using Sydenor.Backend.Event;

namespace Sydenor.Backend.Monitoring.Messages {
public class MonitoringSelectOnlineRaceMessage {
	public readonly EventData onlinerace;
	public MonitoringSelectOnlineRaceMessage(EventData onlinerace) {
		this.onlinerace = onlinerace;
	}
}
}
