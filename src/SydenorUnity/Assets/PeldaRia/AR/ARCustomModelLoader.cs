/*
 * Loads single-model asset bundles from a URL or a local file. Each model and its bundle are
 * cached in static dictionaries keyed by the lower-cased URL, so both load paths and
 * GetModelForUrl share one cache. CleanModels unloads every cached bundle and empties both maps.
 */
using AiUnity.Common.Attributes;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace PeldaRia.AR
{
#pragma warning disable 0618
    
	using AiUnity.NLog.Core;
	using System;
	using System.Collections.Generic;
	using System.Net;
	using UnityEngine;

	public static class ARCustomModelLoader 
	{
		/// <summary>
		/// Both maps gain entries together, under the same key.
		/// </summary>
		private static Dictionary<string, GameObject> loadedModels = new Dictionary<string, GameObject>();
		private static Dictionary<string, AssetBundle> loadedBoundles = new Dictionary<string, AssetBundle>();
		
		static NLogger log = SydenorLogger.GetLogger();

		
		public static GameObject LoadModelFromUrl(string url)
		{
			var requestUrl = url;
			// Only the cache key is lower-cased; the download uses the caller's spelling, so URLs
			// that differ only in case share one entry.
			url = url.ToLower();
			
			if (loadedModels.ContainsKey(url))
			{
				return loadedModels[url];
			}

			try
			{
				// The download is synchronous and blocks the calling thread until it finishes or
				// throws.
				var client = new WebClient();
				Byte[] myDataBuffer = client.DownloadData(requestUrl);
				client.Dispose();
				AssetBundle bundle = AssetBundle.LoadFromMemory(myDataBuffer);
				
				var array = bundle.LoadAllAssets();

				// A bundle must hold exactly one asset. Otherwise it is unloaded with its assets,
				// null is returned, and nothing is cached, so a later call tries again.
				if (array.Length != 1)
				{
					bundle.Unload(true);
					return null;
				}
				
				var model = (GameObject) array[0];
				loadedModels.Add(url, model);
				loadedBoundles.Add(url, bundle);
				return model;
			}
			catch (Exception e)
			{
				// Any failure, including a cast of a non-GameObject asset, is logged and reported
				// as null.
				log.Error(e, $"Failed load custom model asset file url:{url}");
				return null;
			}
		}
		
		public static GameObject GetModelForUrl(string url)
		{
			url = url.ToLower();
			if (!loadedModels.ContainsKey(url))
			{
				return null;
			}
		
			return loadedModels[url];
		}
		
		public static void CleanModels()
		{
			foreach (var bundleKey in loadedBoundles.Keys)
			{
				// Unload(true) also destroys the loaded assets, so models handed out earlier
				// become invalid.
				loadedBoundles[bundleKey].Unload(true);
			}

			loadedModels.Clear();
			loadedBoundles.Clear();
		}
		
		
		/// <summary>
		/// url serves only as the cache key; the bundle is read from path.
		/// </summary>
		public static GameObject LoadModelFromFile(string url, string path)
		{
			url = url.ToLower();
			if (loadedModels.ContainsKey(url))
			{
				return loadedModels[url];
			}

			try
			{
				AssetBundle bundle = AssetBundle.LoadFromFile(path);
				
				var array = bundle.LoadAllAssets();

				if (array.Length != 1)
				{
					bundle.Unload(true);
					return null;
				}
				
				var model = (GameObject) array[0];
				loadedModels.Add(url, model);
				loadedBoundles.Add(url, bundle);
				return model;
			}
			catch (Exception e)
			{
				log.Error(e, $"Failed load custom model asset file path:{path} url:{url}");
				return null;
			}
		}
	}
}
