/*
 * Monitoring login message carrying a username and password, each fixed once by the constructor.
 */
namespace Sydenor.Backend.Monitoring.Messages {

/// <summary>
/// Messages
/// </summary>
public class MonitoringLoginMessage {

	public readonly string username;
	public readonly string userPassword;
	public MonitoringLoginMessage(string username, string userPassword) {
		this.username = username;
		this.userPassword = userPassword;
	}
}
}
