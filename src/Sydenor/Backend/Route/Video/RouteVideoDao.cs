/*
 * Persists RouteVideoInfo records as JSON under per-route storage keys built from "videos", the
 * route id and "info". Load rejects an entry whose stored RouteId differs from the requested one,
 * logging it and moving it aside with MoveError. LoadAll enumerates the videos directory and loads
 * each integer-named subkey, and RemoveAll deletes the directories of whatever LoadAll returns.
 */
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route.Video
{
  public class RouteVideoDao : BaseDao
  {
    private static readonly NLogger log = SydenorLogger.GetLogger();

    public RouteVideoDao() : base(null)
    {
    }

    public RouteVideoInfo Load(int routeId)
    {
      var key = GetVideoInfoKey(routeId);
      var res = storage.LoadJson<RouteVideoInfo>(key);
      if( res == null)
      {
          return null;
        }

      if( res.RouteId != routeId)
	    {
	      log.Error($"Load: wrong video RouteId: {res.RouteId}, key: {key}");
	      storage.MoveError(key);
	      return null;
	    }

      return res;
    }

    public List<RouteVideoInfo> LoadAll()
    {
      var dir  = GetVideosDirKey();
      var res = new List<RouteVideoInfo>();
      // Subkeys that are not integers, or whose info fails to load, are skipped, so RemoveAll
      // leaves their directories in place.
      foreach (var subKey in storage.GetSubKeys(dir)) 
      {
        if (int.TryParse(subKey, out var routeId))
        {
          var video = Load(routeId);
          if (video != null)
          {
            res.Add(video);
          }
        }
      }

      return res;
    }
    
    public void Save(RouteVideoInfo videoInfo)
    {
      var key = GetVideoInfoKey(videoInfo.RouteId);
      storage.SaveJson(key, videoInfo);
    }

    public void Delete(int routeId)
    {
      // Deletes the whole route directory, not only its info entry.
      var key = GetVideoDirKey(routeId);
      storage.DeleteAll(key);
    }

    public override void RemoveAll()
    {
      var videos = LoadAll();
      foreach (var video in videos)
      {
        storage.DeleteAll(GetVideoDirKey(video.RouteId));
      }
    }

    public string GetVideoDirKey(int routeId)
    {
      return StorageManager.CreateKey("videos", routeId);
    }

    public string GetVideosDirKey()
    {
      return StorageManager.CreateKey("videos");
    }

    private string GetVideoInfoKey(int routeId)
    {
      return StorageManager.CreateKey("videos", routeId, "info");
    }
  }
}
