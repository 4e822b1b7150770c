/*
 * Lets callers pass a nullable route id; a missing id gives None without asking the manager.
 */
using Sydenor.Backend.Route.Video;

namespace Sydenor.Backend.Monitoring.Extensions {
public static class RouteVideoManagerExtension {
	public static RouteVideoDownloadStatus GetVideoDownloadStatus (this RouteVideoManager manager, int? routeId) {
		if (routeId.HasValue) {
			return manager.GetVideoDownloadStatus(routeId.Value);
		}

		return RouteVideoDownloadStatus.None;
	}
}
}
