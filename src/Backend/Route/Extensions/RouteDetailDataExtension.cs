/*
 * Hashes the route's geometry followed by its video points as JSON, so only those two lists affect
 * the value.
 */
using PeldaRia.Backend.Utils;
using fastJSON;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Route.Extensions
{
	public static class RouteDetailDataExtension
	{
		public static string GeoAndVideoHash(this RouteDetailData data)
		{
			return InsecureHasher.HashUtf8(JSON.ToJSON(data.Geometry) +
			                               JSON.ToJSON(data.VideoPoints));
		}
	}
}
