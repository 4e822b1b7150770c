/*
 * Empty marker message whose type alone signals a monitoring logout.
 */
namespace Sydenor.Backend.Monitoring.Messages {
public class MonitoringLogoutMessage { }
}
