/*
 * Keeps a route's AR data and the rider jerseys in files under the data directory, downloading
 * each file only when it is not there yet. A route's AR file is fetched by GetARFileAsync, then
 * LoadARData reads it, swaps each panorama url for its local copy and starts the custom model
 * loads. Jerseys go through one shared list task, LoadJerseys downloads their texture bundles, and
 * LoadModelTextures and UnloadModelTextures reference-count the bundles loaded from those files.
 * All downloads pass through DownloadFileAsync, which shares one running task per target path. The
 * lock object guards the download table, the loaded jerseys and the jersey list task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.AR;
using PeldaRia.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.Backend.AR
{
    /// <summary>
    /// AR data of the routes (the AR file, its panoramas and custom models) and the jerseys of the rider models,
    /// downloaded into the data directory.
    /// </summary>
    [UsedImplicitly]
    public class ARManager
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private const string ArDirName = "ar";
        private const string PanoramasDirName = "panoramas";
        private const string JerseysDirName = "jerseys";
        private const string ArFileExtension = ".ar";
        private const string IronManJerseyName = "ironman";

        private readonly IEventAggregator messenger;

        /// <summary>
        /// Guards downloads, loadedJerseys and jerseyListTask, and the delete and recreate of the
        /// AR directory.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Running downloads keyed by target path; an entry is removed when its download ends,
        /// whether it succeeded or failed.
        /// </summary>
        private readonly Dictionary<string, Task<string>> downloads = new Dictionary<string, Task<string>>();
        /// <summary>
        /// Jerseys whose bundle is loaded, keyed by jersey id, with the count of loads not yet
        /// unloaded.
        /// </summary>
        private readonly Dictionary<int, LoadedJersey> loadedJerseys = new Dictionary<int, LoadedJersey>();
        private Task<IReadOnlyList<ARJerseyData>> jerseyListTask;

        public ARManager()
        {
            messenger = IoC.Get<IEventAggregator>();
        }

        private static string ArDir => Path.Combine(AppConfig.DataDir, ArDirName);

        private static string JerseysDir => Path.Combine(AppConfig.DataDir, JerseysDirName);

        public void Init()
        {
            Directory.CreateDirectory(ArDir);
            Directory.CreateDirectory(JerseysDir);
        }

        /// <summary>
        /// AR files of versions before 0.12.3 cannot be read: the cache is cleared.
        /// </summary>
        public void TryUpdateTo_0_12_3()
        {
            // Only the AR directory is cleared; the jersey bundles are kept.
            ClearCachedData();
        }

        public void ClearCachedData()
        {
            lock (sync)
            {
                // The panorama files sit inside the AR directory, so they are deleted as well and
                // downloaded again on the next load.
                FileUtils.DeleteDirectory(ArDir, true);
                Directory.CreateDirectory(ArDir);
            }
        }

        #region AR data

        /// <returns>
        /// Path of the route's downloaded AR file, <c>null</c> when the route has none or the download failed.
        /// </returns>
        public async Task<string> GetARFileAsync(RouteInfoData route, CancellationToken token)
        {
            if (!route.IsAr)
            {
                return null;
            }

            // The name holds id and version, so a new route version never reuses an older file,
            // e.g. route 12 version 3 maps to 12_3.ar.
            string path = Path.Combine(ArDir, $"{route.Id}_{route.Version}{ArFileExtension}");
            if (File.Exists(path))
            {
                return path;
            }

            // The token is not passed to the download; it is checked only after the download ends,
            // so a cancelled caller gets OperationCanceledException while the file may still be
            // written.
            string result = await DownloadFileAsync(route.ARFileUrl, path, QueueId.Main);
            token.ThrowIfCancellationRequested();
            return result;
        }

        /// <summary>
        /// Reads the AR file and downloads what it shows: its panoramas (whose url then is the local file)
        /// and its custom models. A panorama that cannot be downloaded is left out.
        /// </summary>
        public async Task<ARData> LoadARData(string arFilePath, CancellationToken token, Action<LoadARDataProgress> progress)
        {
            progress?.Invoke(LoadARDataProgress.LoadingARFile);
            ARData data = await Task.Run(() => ARData.LoadFromFile(arFilePath), token);
            token.ThrowIfCancellationRequested();

            progress?.Invoke(LoadARDataProgress.LoadingPanoramas);
            if (data.Panoramas != null)
            {
                var panoramas = new List<ARPanoramaData>();
                foreach (ARPanoramaData panorama in data.Panoramas)
                {
                    // The file name is the hash of the url, so the same panorama url shared by
                    // several routes is stored and downloaded once.
                    string path = Path.Combine(ArDir, PanoramasDirName, InsecureHasher.HashUtf8(panorama.url));
                    string localPath = File.Exists(path) ? path : await DownloadFileAsync(panorama.url, path, QueueId.Panoramas);
                    token.ThrowIfCancellationRequested();
                    if (localPath == null)
                    {
                        log.Warn($"Panorama {panorama.name} not downloaded: {panorama.url}");
                        continue;
                    }

                    // The panorama object is changed in place, so the returned data refers to
                    // local files only.
                    panorama.url = localPath;
                    panoramas.Add(panorama);
                }

                data.Panoramas = panoramas.ToArray();
            }

            progress?.Invoke(LoadARDataProgress.LoadingModels);
            if (data.Objects != null)
            {
                // Many objects can share one model url; Distinct starts each url once per call.
                foreach (string url in data.Objects.Select(o => o.CustomUrl).Where(u => !string.IsNullOrEmpty(u)).Distinct())
                {
                    token.ThrowIfCancellationRequested();
                    ARCustomModelLoader.LoadModelFromUrl(url);
                }
            }

            return data;
        }

        #endregion

        #region Jerseys

        /// <returns>
        /// All jerseys, <c>null</c> when the list cannot be downloaded.
        /// </returns>
        public Task<IReadOnlyList<ARJerseyData>> GetJerseyList()
        {
            lock (sync)
            {
                // A running or successful request is shared; a new request is sent only when there
                // is none yet, the last one threw, or it ended with no list.
                if (jerseyListTask == null || jerseyListTask.IsFaulted || (jerseyListTask.IsCompleted && jerseyListTask.Result == null))
                {
                    jerseyListTask = new ApiOperationGetJerseys().SendAsync(CancellationToken.None, false);
                }

                return jerseyListTask;
            }
        }

        /// <summary>
        /// Downloads the textures of all jerseys; <see cref="JerseyDownloadedMessage"/> tells of each new one.
        /// </summary>
        public async void LoadJerseys()
        {
            try
            {
                IReadOnlyList<ARJerseyData> jerseys = await GetJerseyList();
                if (jerseys == null)
                {
                    log.Warn("Jersey list not available, jerseys not loaded");
                    return;
                }

                // Jerseys without a texture url have nothing to download and are skipped.
                foreach (ARJerseyData jersey in jerseys.Where(j => !string.IsNullOrEmpty(j.TextureUrl)))
                {
                    string path = GetJerseyFilePath(jersey);
                    // An existing file is taken as done and sends no message, so only new
                    // downloads are announced.
                    if (File.Exists(path))
                    {
                        continue;
                    }

                    if (await DownloadFileAsync(jersey.GetUrl(), path, QueueId.Jerseys) != null)
                    {
                        messenger.BeginPublishOnUIThread(new JerseyDownloadedMessage(jersey));
                    }
                }
            }
            catch (Exception e)
            {
                // The method is async void, so errors are logged here; an uncaught one would not
                // reach the caller.
                log.Error(e, $"LoadJerseys failed: {e.Message}");
            }
        }

        /// <summary>
        /// Loads the downloaded textures of the jersey. Each load with <paramref name="isNew"/> set must be matched by
        /// <see cref="UnloadModelTextures"/>; without it (jersey not downloaded) the list is empty.
        /// </summary>
        public ModelTexturesList LoadModelTextures(int jerseyId, out bool isNew)
        {
            lock (sync)
            {
                // A loaded jersey only gains a reference; its bundle is not opened again.
                if (loadedJerseys.TryGetValue(jerseyId, out LoadedJersey loaded))
                {
                    loaded.References++;
                    isNew = true;
                    return loaded.Textures;
                }

                ARJerseyData jersey = FindJersey(jerseyId);
                // Until the jersey list has arrived FindJersey gives null, so this load returns an
                // empty list with isNew false and keeps nothing.
                AssetBundle bundle = jersey != null ? AssetBundle.LoadFromFile(GetJerseyFilePath(jersey)) : null;
                if (bundle == null)
                {
                    isNew = false;
                    return new ModelTexturesList();
                }

                var textures = new ModelTexturesList();
                // Textures are sorted by name: one containing helm is the helmet, bike the bike,
                // any other the jersey; e.g. Bike_Frame becomes BikeTexture, and a later texture
                // of the same kind replaces an earlier one.
                foreach (Texture2D texture in bundle.LoadAllAssets().OfType<Texture2D>())
                {
                    string name = texture.name.ToLowerInvariant();
                    if (name.Contains("helm"))
                        textures.HelmTexture = texture;
                    else if (name.Contains("bike"))
                        textures.BikeTexture = texture;
                    else
                        textures.JerseyTexture = texture;
                }

                // The first load counts as one reference; see LoadedJersey.References.
                loadedJerseys.Add(jerseyId, new LoadedJersey(bundle, textures));
                isNew = true;
                return textures;
            }
        }

        public void UnloadModelTextures(int jerseyId)
        {
            lock (sync)
            {
                // An id that is not loaded, or was unloaded already, is ignored.
                if (!loadedJerseys.TryGetValue(jerseyId, out LoadedJersey loaded))
                {
                    return;
                }

                if (--loaded.References > 0)
                {
                    return;
                }

                // The count reached zero; Unload(true) also frees the loaded textures, so no
                // caller may still use them.
                loaded.Bundle.Unload(true);
                loadedJerseys.Remove(jerseyId);
            }
        }

        /// <summary>
        /// Whether the jersey is an IRONMAN one, worn with the triathlon model.
        /// </summary>
        public bool IsIronManJersey(int jerseyId)
        {
            string name = FindJersey(jerseyId)?.Name;
            // Spaces are removed and case is ignored, so Iron Man Kona matches as IronManKona.
            return name != null && name.Replace(" ", string.Empty).IndexOf(IronManJerseyName, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private ARJerseyData FindJersey(int jerseyId)
        {
            // The field is read once into a local, without the lock, so the checks and the lookup
            // all use the same task.
            Task<IReadOnlyList<ARJerseyData>> task = jerseyListTask;
            // Returns null while the list is missing, loading, failed or empty.
            if (task == null || !task.IsCompleted || task.IsFaulted || task.Result == null)
            {
                return null;
            }

            return task.Result.FirstOrDefault(j => j.Id == jerseyId);
        }

        private static string GetJerseyFilePath(ARJerseyData jersey)
        {
            return Path.Combine(JerseysDir, jersey.GetKey());
        }

        #endregion

        /// <summary>
        /// Downloads the file once at a time for the path.
        /// </summary>
        /// <returns>The path, <c>null</c> when the download failed.</returns>
        private Task<string> DownloadFileAsync(string url, string path, QueueId queueId)
        {
            lock (sync)
            {
                if (!downloads.TryGetValue(path, out Task<string> task))
                {
                    task = DownloadFileInnerAsync(url, path, queueId);
                    // When the inner task has already finished, its finally block has run and
                    // found nothing to remove, so adding it would leave a stale entry that later
                    // callers would get for good. A download that ends later on another thread
                    // waits in its finally for this lock, so its entry is added before it is
                    // removed.
                    if (!task.IsCompleted)
                    {
                        downloads.Add(path, task);
                    }
                }

                return task;
            }
        }

        private async Task<string> DownloadFileInnerAsync(string url, string path, QueueId queueId)
        {
            try
            {
                // Creates the target folder, e.g. the panoramas folder, which Init does not
                // create.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                DownloaderResult result = await new DownloaderToFile(url, path).DownloadAsync(queueId);
                if (result.IsError || result.IsCancelled)
                {
                    log.Warn($"Download of {url} failed: {result.Status} {result.ErrorText}");
                    return null;
                }

                return path;
            }
            catch (Exception e)
            {
                log.Error(e, $"Download of {url} failed: {e.Message}");
                return null;
            }
            finally
            {
                lock (sync)
                {
                    // Runs on every exit, so a failed path can be downloaded again on a later
                    // call.
                    downloads.Remove(path);
                }
            }
        }

        private class LoadedJersey
        {
            public readonly AssetBundle Bundle;
            public readonly ModelTexturesList Textures;
            /// <summary>
            /// Starts at one for the load that creates the entry; each further load adds one and
            /// each unload takes one away.
            /// </summary>
            public int References = 1;

            public LoadedJersey(AssetBundle bundle, ModelTexturesList textures)
            {
                Bundle = bundle;
                Textures = textures;
            }
        }
    }
}
