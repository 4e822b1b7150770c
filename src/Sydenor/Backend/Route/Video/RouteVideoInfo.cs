/*
 * Plain data record describing one route's video, stored as JSON by RouteVideoDao keyed on
 * RouteId.
 */
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Video
{
  public class RouteVideoInfo
  {
    public int RouteId;

    public string Name;

    public long Size;

    public int Quality; 

    public bool OpticalFlow; 

    public string Url;

    public SportFlags Sports;
  }
}
