/*
 * Holds one cached download: its saved metadata, its file path (directory plus key), and the
 * refresh that updates both. RefreshAsync lets one refresh of an item run at a time using an async
 * reset event. It downloads to the file, and on success records the time, ETag and Last-Modified,
 * then calls SaveAction so the owner can write its index again. ShouldRefresh and
 * LastRefreshedBefore compare the stored time against a given moment.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;

namespace Sydenor.Backend.Http
{
    public class FileUrlCacheItem
    {
        
        private readonly TimeSpan localValidTimeSpan;

        public FileUrlCacheItemData Data { get; }
        public string FilePath { get; }
        public bool NotFound { get; private set; } = false;

        /// <summary>
        /// Starts set, so the first refresh does not wait.
        /// </summary>
        private readonly AsyncManualResetEvent refreshEvent = new AsyncManualResetEvent(true);
        private readonly RequestManager.DownloaderRetryPolicy retryPolicy;

        public FileUrlCacheItem(string dirPath, string key, string url, TimeSpan validTime,
            RequestManager.DownloaderRetryPolicy retryPolicy) : this(dirPath, new FileUrlCacheItemData()
            {
                Key = key,
                Url = url,
                LastRefreshed = DateTime.MinValue
            }, validTime, retryPolicy)
        {
        }
        
        public FileUrlCacheItem(string dirPath, FileUrlCacheItemData data, TimeSpan validTime,
            RequestManager.DownloaderRetryPolicy retryPolicy)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            FilePath = Path.Combine(dirPath, data.Key);
            localValidTimeSpan = validTime;
            this.retryPolicy = retryPolicy;
        }

        public async Task<bool> RefreshAsync(RequestManager.QueueId queueId,
            CancellationToken token,
            bool forceRefresh)
        {
            // Waits while another refresh holds the event. The finally block sets it again on
            // every exit path, including early returns and exceptions.
            await refreshEvent.WaitAsync();
            token.ThrowIfCancellationRequested();
            
            if (!refreshEvent.CheckAndReset())
            {
                // Another refresh has been fired till here
                // And it has been completed, so just bail out
                return false;
            }
            
            try
            {
                // Checked again after the event is claimed, because a refresh that just finished
                // may have made the item fresh.
                if (!forceRefresh && !ShouldRefresh(DateTime.UtcNow))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(Data.Url))
                {
                    SydenorLogger.GetLogger(this).Error("No Url for: " + Data.Key);
                    return false;
                }
                
                // The ETag and Last-Modified from the previous successful download are passed to
                // the downloader with the item's retry policy.
                var downloader = new DownloaderToFile(Data.Url, FilePath)
                {
                    ETag = Data.ETag,
                    LastModified = Data.LastModified,
                    RetryPolicy = retryPolicy
                };

                downloader.CheckFile();
                
                var result = await downloader.DownloadAsync(queueId, token);

                // Set from every finished download, so a later successful download clears an
                // earlier 404.
                NotFound = result.ErrorCode == System.Net.HttpStatusCode.NotFound;

                // On failure or cancel, LastRefreshed stays unchanged, so ShouldRefresh keeps
                // returning true.
                if (result.IsError || result.IsCancelled)
                    return false;
                
                Data.LastRefreshed = DateTime.UtcNow;
                var eTag = downloader.ETag;
                if (eTag != null && eTag != Data.ETag)
                    Data.ETag = eTag;
                if (downloader.LastModified is var lastModified && lastModified != null)
                {
                    // The downloader's DateTimeOffset is stored as a UTC DateTime.
                    var newLastModified = lastModified.GetValueOrDefault().UtcDateTime;
                    if (newLastModified != Data.LastModified)
                        Data.LastModified = newLastModified;
                }
            }
            finally
            {
                refreshEvent.Set();
            }

            // Runs after the event is released and only on the success path.
            SaveAction?.Invoke();
            return true;
        }

        public Action SaveAction;

        public bool ShouldRefresh(DateTime time)
        {
            // With a 10 hour window and LastRefreshed at 08:00, this turns true after 18:00.
            // MinValue means it is always true.
            return Data == null || Data.LastRefreshed + localValidTimeSpan < time;
        }

        public bool LastRefreshedBefore(DateTime time)
        {
            return Data.LastRefreshed < time;
        }
    }

    /// <summary>
    /// The metadata kept in the index file. The DataMember names are the serialized names for
    /// serializers that honor the attribute.
    /// </summary>
    public class FileUrlCacheItemData
    {
        [DataMember(Name = "key")]
        public string Key;
        [DataMember(Name = "url")]
        public string Url;
        [DataMember(Name = "etag")]
        public string ETag;
        [DataMember(Name = "lm")]
        public DateTime? LastModified = null;
        [DataMember(Name = "lf")]
        public DateTime LastRefreshed = DateTime.MinValue;
    }
}
