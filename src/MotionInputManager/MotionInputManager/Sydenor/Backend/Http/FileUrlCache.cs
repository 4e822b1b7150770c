/*
 * Keeps a folder of files downloaded from URLs, each stored under a caller-chosen key, plus a JSON
 * index of their metadata. Load reads that index, keeps only entries whose files still exist, and
 * then runs CleanUp. Callers then ask for a key and URL and get the local path back; a refresh is
 * either awaited or started in the background. After each successful download ItemRefreshed is
 * raised. Any change to the item set, and each successful item refresh, triggers Save, which
 * writes the whole index again. The dictionary has its own lock and the index file has another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Utils.IO;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http
{
    public class FileUrlCache
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Checked before building debug messages, so the interpolated strings are only built when
        /// debug logging is on.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled;
        
        /// <summary>
        /// Index file kept in the cache directory next to the cached files; DeleteUnused never
        /// deletes it.
        /// </summary>
        private const string ItemsFileName = "_cache.json";
        
        private readonly string dirPath;
        private readonly string itemsFilePath;
        /// <summary>
        /// Freshness window given to each item; an item older than this is refreshed again by
        /// GetAndRefresh.
        /// </summary>
        private readonly TimeSpan validTimeSpan;
        /// <summary>
        /// Age after which DeleteExpired removes an item that has not been refreshed, together with
        /// its file.
        /// </summary>
        private readonly TimeSpan cleanDelay;
        private readonly RefreshCallbackAsync saveCallback;
        /// <summary>
        /// Keyed by cache key. Every read or write locks the dictionary itself, while
        /// fileAccessLock only orders reads and writes of the index file.
        /// </summary>
        private readonly Dictionary<string, FileUrlCacheItem> items = new Dictionary<string, FileUrlCacheItem>();
        private readonly object fileAccessLock = new object();
        
        private readonly RequestManager.DownloaderRetryPolicy retryPolicy;

        /// <summary>
        /// When false, an item whose last download ended in 404 is not downloaded again by either
        /// getter. NotFound lives on the item and not in its saved data, so after Load every item
        /// starts with it false.
        /// </summary>
        public bool RefreshNotFound { get; set; } = true;

        public FileUrlCache(string dirPath, 
                            TimeSpan validTimeSpan, 
                            TimeSpan cleanDelay, 
                            RequestManager.DownloaderRetryPolicy retryPolicy = null)
        {
            if (string.IsNullOrEmpty(dirPath))
                throw new ArgumentNullException(nameof(dirPath));
            
            this.dirPath = dirPath;
            itemsFilePath = Path.Combine(dirPath, ItemsFileName);
            this.validTimeSpan = validTimeSpan;
            this.cleanDelay = cleanDelay;
            // Save is handed to saveCallback wrapped in Task.Run, so TriggerSave callers never
            // write the file on their own thread.
            saveCallback = new RefreshCallbackAsync(() => Task.Run(Save));
            this.retryPolicy = retryPolicy;
        }

        public event EventHandler<FileUrlCacheEventArgs> ItemRefreshed;

        /// <summary>
        /// The refresh here ignores the item's timestamp and is awaited, so the returned path
        /// points at a file from a fresh download attempt. The only exception is a 404 item while
        /// RefreshNotFound is off. A failed download still returns the path.
        /// </summary>
        public async Task<string> GetRefreshedAsync(string key, 
                                                    string url, 
                                                    RequestManager.QueueId queueId,
                                                    CancellationToken token)
        {
            var item = GetOrCreate(key, url);

            if (ShouldRefresh(item, false))
                await RefreshAsync(item, queueId, token, true);
            
            return item.FilePath;
        }

        /// <summary>
        /// Returns the path at once; a refresh is only started when the item's window has passed,
        /// and it is not awaited. For a key seen for the first time, LastRefreshed is MinValue, so
        /// a download starts and the file may not exist yet when the path is returned.
        /// </summary>
        public string GetAndRefresh(string key, 
                                    string url, 
                                    RequestManager.QueueId queueId = RequestManager.QueueId.Main)
        {
            var item = GetOrCreate(key, url);

            if (ShouldRefresh(item, true))
                RefreshAsync(item, queueId, CancellationToken.None, false);
            
            return item.FilePath;
        }

        /// <summary>
        /// Must run before the getters if earlier entries should be reused; it also creates the
        /// directory.
        /// </summary>
        public void Load()
        {
            FilesystemUtils.EnsureDirs(dirPath);

            List<FileUrlCacheItemData> list;
            lock (fileAccessLock)
            {
                list = FilesystemUtils.SimpleJsonLoad<List<FileUrlCacheItemData>>(itemsFilePath);
            }
            
            if (list == null)
                return;

            lock (items)
            {
                foreach (var d in list)
                {
                    // Entries with no key or URL are skipped. For duplicate keys the later entry
                    // replaces the earlier one.
                    if (string.IsNullOrEmpty(d.Key) || string.IsNullOrEmpty(d.Url))
                        continue;
                    var item = new FileUrlCacheItem(dirPath, d, validTimeSpan, retryPolicy);
                    // Entries whose file is gone are dropped, so each loaded item has a file on
                    // disk at this point.
                    if (File.Exists(item.FilePath))
                    {
                        item.SaveAction = TriggerSave;
                        items[d.Key] = item;
                    }
                }
            }
            
            // Runs after loading, so files no longer listed in the index are deleted as unused.
            CleanUp();
        }

        /// <summary>
        /// Expired entries are removed first. Their files are then no longer counted as used, so
        /// DeleteUnused deletes any that DeleteExpired failed to remove.
        /// </summary>
        public void CleanUp()
        {
            DeleteExpired();
            DeleteUnused();
        }

        /// <summary>
        /// Drops every tracked entry and its file through ClearCacheFiles, without saving the now
        /// empty index.
        /// </summary>
        public void TryUpdateTo_0_12_3()
        {
            ClearCacheFiles();
        }
        
        /// <summary>
        /// Paths are copied and the dictionary is cleared under the lock; the files are deleted
        /// outside it so slow disk work does not block other callers. A failed delete is logged and
        /// the loop continues.
        /// </summary>
        private void ClearCacheFiles()
        {
            var removed = new List<string>();
            lock (items)
            {
                removed.AddRange(items.Values.Select(i => i.FilePath));
                items.Clear();
            }

            int counter = 0;
            foreach (var path in removed)
            {
                try
                {
                    FileUtils.DeleteFile(path);
                    counter++;
                }
                catch (Exception e)
                {
                    log.Error(e, $"TryUpdateTo_0_12_3 error: {e.StrictToString()}");
                }
            }

            if (counter > 0 && Debug)
                log.Debug($"{nameof(ClearCacheFiles)} deleted {counter} files");
        }
        
        /// <summary>
        /// DeleteUnused then removes any file left in the directory except the index, and
        /// TriggerSave writes the empty index.
        /// </summary>
        public void ClearAll()
        {
            ClearCacheFiles();
            DeleteUnused();
            TriggerSave();
        }

        /// <summary>
        /// checkTimestamp false means refresh regardless of age; the 404 rule applies in both
        /// cases.
        /// </summary>
        private bool ShouldRefresh(FileUrlCacheItem item, bool checkTimestamp)
        {
            if (item.NotFound && !RefreshNotFound)
                return false;
            return !checkTimestamp || item.ShouldRefresh(DateTime.UtcNow);
        }

        private void DeleteExpired()
        {
            // With cleanDelay of 90 days, an item last refreshed 100 days ago is deleted. An item
            // whose downloads never succeeded keeps LastRefreshed at MinValue and is deleted on
            // the next clean-up.
            var cleanTime = DateTime.UtcNow - cleanDelay;
            var toDelete = GetAll(i => i.LastRefreshedBefore(cleanTime));
            foreach (var i in toDelete)
            {
                try
                {
                    FileUtils.DeleteFile(i.FilePath);
                }
                catch (Exception e)
                {
                    log.Error(e, $"DeleteExpired error: Failed to delete file {i.FilePath}: {e.StrictToString()}");
                }
            }
            
            // Entries are removed even when their file could not be deleted.
            RemoveAll(toDelete.Select(i => i.Data.Key));
        }

        /// <summary>
        /// Only top-level files are checked. Matching works because EnumerateFiles returns paths
        /// built from dirPath, just as each item's FilePath is.
        /// </summary>
        private void DeleteUnused()
        {
            HashSet<string> used;
            lock (items)
            {
                used = new HashSet<string>(items.Values.Select(i => i.FilePath));
            }
            
            used.Add(itemsFilePath);
            
            var counter = 0;
            if (TryEnumerateDirectory(dirPath, out var files))
            {
                foreach (var f in files)
                {
                    if (!used.Contains(f))
                    {
                        try
                        {
                            FileUtils.DeleteFile(f);
                            counter++;
                        }
                        catch (Exception e)
                        {
                            log.Error(e, $"DeleteUnused error: failed to delete file {f}: {e.StrictToString()}");
                        }
                    }
                }
            }
            
            if (counter > 0 && Debug)
                log.Debug($"{nameof(DeleteUnused)} deleted {counter} files");
        }

        /// <summary>
        /// Null or empty key or URL throws. The key becomes the file name inside dirPath.
        /// </summary>
        private FileUrlCacheItem GetOrCreate(string key, string url)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));
            if (string.IsNullOrEmpty(url))
                throw new ArgumentNullException(nameof(url));

            FileUrlCacheItem item;
            lock (items)
            {
                item = items.GetValueOrDefault(key);
                if (item != null)
                {
                    // An existing item takes the latest URL, so the next refresh downloads from
                    // it.
                    item.Data.Url = url;
                }
                else
                {
                    item = new FileUrlCacheItem(dirPath, key, url, validTimeSpan, retryPolicy)
                    {
                        SaveAction = TriggerSave
                    };
                    items[key] = item;
                }
            }
            
            // Called on every lookup, including hits, so the index is written after each call.
            TriggerSave();
            
            return item;
        }

        private List<FileUrlCacheItem> GetAll(Func<FileUrlCacheItem, bool> filter)
        {
            lock (items)
            {
                return items.Values.Where(filter).ToList();
            }
        }

        private void RemoveAll(IEnumerable<string> keys)
        {
            lock (items)
            {
                foreach (var k in keys)
                {
                    var r = items.GetValueOrDefault(k);
                    if (r != null)
                    {
                        // Detached so a refresh still running on a removed item no longer triggers
                        // a save.
                        r.SaveAction = null;
                        items.Remove(k);
                    }
                }
            }
            
            TriggerSave();
        }

        private async Task RefreshAsync(FileUrlCacheItem item,
                                        RequestManager.QueueId queueId,
                                        CancellationToken token,
                                        bool forceRefresh = false)
        {
            // The event fires only when the item reports a completed download, and it is raised on
            // whichever thread the await resumes.
            if (await item.RefreshAsync(queueId, token, forceRefresh))
                ItemRefreshed?.Invoke(this, new FileUrlCacheEventArgs(item.Data.Url, item.FilePath));
        }

        private void TriggerSave()
        {
            saveCallback?.Invoke();
        }

        /// <summary>
        /// The snapshot is taken under the dictionary lock and written under the file lock, so a
        /// write never blocks dictionary access. Sorting by key keeps the file's entry order stable
        /// between saves.
        /// </summary>
        private void Save()
        {
            List<FileUrlCacheItemData> ordered;
            lock (items)
            {
                ordered = items.Values
                               .Select(i => i.Data)
                               .OrderBy(d => d.Key)
                               .ToList();
                
            }
            
            lock(fileAccessLock)
                FilesystemUtils.SimpleJsonSave(itemsFilePath, ordered);
        }

        /// <summary>
        /// Returns false and logs a warning instead of throwing, so a missing directory just skips
        /// DeleteUnused.
        /// </summary>
        private static bool TryEnumerateDirectory(string path, out IEnumerable<string> files)
        {
            try
            {
                files = Directory.EnumerateFiles(path);
                return true;
            }
            catch (Exception e)
            {
                log.Warn("TryEnumerateDirectory failed: " + e.StrictToString());
                files = null;
                return false;
            }
        }
    }
    
    public class FileUrlCacheEventArgs : EventArgs
    {
        public readonly string Url;
        public readonly string FilePath;

        public FileUrlCacheEventArgs(string url, string filePath)
        {
            Url = url;
            FilePath = filePath;
        }
    }
}
