/*
 * Reasons that a dashboard check or download can fail, numbered from 0.
 */
namespace Sydenor.UI.Dashboard
{
	public enum FailReason
	{
		SubscriptionCheckFailed,
		RouteCheckFailed,
		OnlineRaceCheckFailed,
        ArDataDownloadFailed,
        MultiplayerServerCheckFailed,
        TvOsNoWeb,
	}
}
