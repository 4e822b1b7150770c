/*
 * Tracks downloads of route videos to local files and keeps one entry per route id in videoData,
 * in memory and in the dao's stored records. Init rebuilds the entries from stored records and the
 * files on disk. Public start and resume calls create a fresh entry and run the download in the
 * background. Pause and cancel set flags on the entry and then trigger its cancellation token. The
 * status is never stored: GetVideoDownloadStatus derives it each time from the Running and Paused
 * flags, the token and the downloader result. Completion is announced through DownloadCompleted on
 * the UI thread, and progress and free-space figures come from the sizes of the final file and the
 * .part temp file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route.Video
{
    [UsedImplicitly]
    public class RouteVideoManager : IDisposable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private const string VideoExtension = ".mp4";
        private const string TempExtension = ".part";

        /// <summary>
        /// Passed to the downloader as the timeout for each request.
        /// </summary>
        private static readonly TimeSpan VideoDownloadRequestTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Per-route state. Running stays true from the start of a download until the downloader's
        /// result is stored. Result is unset while the download is running.
        /// </summary>
        private class VideoDownloadData
        {
            public RouteVideoInfo Info;
            
            public DownloaderResult Result;

            public bool Paused;
            public bool Running;
            
            public DownloaderToFile Downloader;
            public CancellationTokenSource CancellationTokenSource;
        }

        private readonly RouteVideoDao dao;
        /// <summary>
        /// Route id to download state; at most one entry per route, which the private start method
        /// enforces by removing before adding.
        /// </summary>
        private readonly Dictionary<int, VideoDownloadData> videoData = new Dictionary<int, VideoDownloadData>();
        
        /// <summary>
        /// Starts with an empty handler, so Invoke never hits a null delegate even with no
        /// subscribers.
        /// </summary>
        public event Action<int> DownloadCompleted = a => { };
        
        public RouteVideoManager()
        {
            dao = new RouteVideoDao();
        }
        
        /// <summary>
        /// Must run before other calls, since the other calls only see routes loaded into
        /// videoData. A stored record is kept only if its final video file exists or its temp file
        /// holds at least 1 MiB; otherwise the record is deleted through the dao.
        /// </summary>
        public void Init()
        {
            if (log.IsDebugEnabled)
            {
                string videoDirPath = Path.Combine(AppConfig.DataDir, dao.GetVideosDirKey());
                log.Debug($"Route videos path: {videoDirPath}");
            }
            
            foreach (RouteVideoInfo videoInfo in dao.LoadAll())
            {
                //finished download
                if (ContainsVideoFile(videoInfo.RouteId))
                {
                    // Restored entries have no Downloader or CancellationTokenSource, so pause and
                    // cancel do nothing on them until a new download starts.
                    VideoDownloadData data = new VideoDownloadData
                    {
                        Info = videoInfo,
                        Result = DownloaderResult.CreateDownloaded()
                    };
                    
                    videoData.Add(videoInfo.RouteId, data);
                }
                //unfinished download
                else if (ContainsTempVideoFile(videoInfo.RouteId))
                {
                    // 1024 * 1024 is 1,048,576 bytes; a partial file smaller than this is dropped
                    // rather than offered for resume.
                    if (GetVideoTempFileSize(videoInfo.RouteId) < 1024 * 1024)
                    {
                        dao.Delete(videoInfo.RouteId);
                    }
                    else
                    {
                        // Paused is set so that the cancelled result reads as Paused rather than
                        // Cancelled, which lets ResumeVideoDownloadAsync accept this entry.
                        VideoDownloadData data = new VideoDownloadData
                        {
                            Info = videoInfo,
                            Result = DownloaderResult.CreateCancelled(),
                            Paused = true
                        };
                        
                        videoData.Add(videoInfo.RouteId, data);
                    }
                }
                //cannot resume or already finished
                else
                {
                    dao.Delete(videoInfo.RouteId);
                }
            }
        }
        
        /// <summary>
        /// Returns a new list, so later changes to videoData do not alter a list already handed
        /// out.
        /// </summary>
        public IReadOnlyList<RouteVideoInfo> GetVideoInfos()
        {
            List<RouteVideoInfo> videoInfos = new List<RouteVideoInfo>();
            foreach (KeyValuePair<int, VideoDownloadData> kv in videoData)
            {
                videoInfos.Add(kv.Value.Info);
            }

            return videoInfos;
        }
        
        public RouteVideoInfo GetVideoInfo(int routeId)
        {
            return videoData.TryGetValue(routeId, out VideoDownloadData data) ? data.Info : null;
        }

        /// <summary>
        /// Refuses while a download is still running, including while it is pausing or cancelling.
        /// Otherwise it removes the entry and the stored record, and returns true even when the
        /// route was unknown.
        /// </summary>
        public bool DeleteVideo(int routeId)
        {
            VideoDownloadData data = GetVideoDownloadData(routeId);
            if (data != null && data.Running)
            {
                return false;
            }
            
            videoData.Remove(routeId);
            dao.Delete(routeId);
            
            return true;
        }

        /// <summary>
        /// Returns false if the route already has any entry, whether running, done, paused or
        /// failed. Otherwise it saves the new record before the download starts, so Init can find
        /// it after a restart.
        /// </summary>
        public bool StartVideoDownloadAsync(int routeId, RouteVideoData routeVideoData, SportFlags sports, string name)
        {
            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            if (videoInfo != null)
            {
                return false;
            }

            videoInfo = CreateVideoInfo(routeId, routeVideoData, sports, name);
            dao.Save(videoInfo);

            StartVideoDownloadAsync(videoInfo);

            return true;
        }

        /// <summary>
        /// Only Paused or Failed downloads with a surviving temp file can resume, and they restart
        /// from the temp file's current byte count.
        /// </summary>
        public bool ResumeVideoDownloadAsync(int routeId)
        {
            if (!CanResumeVideoDownload(routeId))
            {
                return false;
            }

            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            long from = GetVideoDownloadedBytes(routeId);

            StartVideoDownloadAsync(videoInfo, from);

            return true;
        }

        public void PauseVideoDownload(int routeId)
        {
            CancelVideoDownload(routeId, pause: true);
        }

        /// <summary>
        /// Returns the ids that were running, so the caller can resume exactly those later.
        /// CancelVideoDownload changes only the entry's flags, not the dictionary being enumerated.
        /// </summary>
        public List<int> PauseAllVideoDownloads()
        {
            List<int> ret = new List<int>();
            foreach (int routeId in videoData.Keys)
            {
                if (GetVideoDownloadStatus(routeId) == RouteVideoDownloadStatus.Running)
                {
                    PauseVideoDownload(routeId);
                    ret.Add(routeId);
                }
            }

            return ret;
        }

        public void CancelVideoDownload(int routeId)
        {
            CancelVideoDownload(routeId, pause: false);
        }

        /// <summary>
        /// Runs the download and records its outcome on the entry. Callers return right away and
        /// learn of completion only through DownloadCompleted.
        /// </summary>
        private async void StartVideoDownloadAsync(RouteVideoInfo videoInfo, long from = 0)
        {
            string path = GetVideoFilePath(videoInfo.RouteId);
            FilesystemUtils.EnsureDirsForFile(path);
            
            //remove previously done download
            videoData.Remove(videoInfo.RouteId);

            // KeepTempFile starts as true so a pause leaves the partial .part file for resume. The
            // downloader is set to retry 5 times using the exponential delay generator.
            VideoDownloadData data = new VideoDownloadData
            {
                Info = videoInfo,
                Paused = false,
                Running = true,
                Downloader = new DownloaderToFile(requestUri: videoInfo.Url, filePath: path)
                {
                    KeepTempFile = true,
                    RetryPolicy = new DownloaderRetryPolicy(retryCount: 5,
                        DownloaderRetryPolicy.ExpDelayGenerator),
                    RequestTimeout = VideoDownloadRequestTimeout
                },
                CancellationTokenSource = new CancellationTokenSource()
            };
            
            // Dictionary.Add throws on an existing key, which is why the old entry for this route
            // is removed first.
            videoData.Add(videoInfo.RouteId, data);

            // from is the byte offset to continue at; it is 0 for a fresh download and the temp
            // file size on resume.
            DownloaderResult result = await data.Downloader.DownloadAsync(
                QueueId.Videos, from: from, data.CancellationTokenSource.Token);

            // Result is stored before Running is cleared, so GetVideoDownloadStatus never reads a
            // missing result once Running is false.
            data.Result = result;
            data.Running = false;

            // The checks below only log; they do not change the status, which still comes from
            // Result.
            FileInfo fileInfo = new FileInfo(data.Downloader.FilePath);

            if (!fileInfo.Exists)
            {
                log.Error($"Video download finished - downloaded video file does not exist" +
                          $" [route - {videoInfo.RouteId}, quality {videoInfo.Quality}]");
            }
            else if (data.Info.Size != fileInfo.Length)
            {
                log.Error($"Video download finished - Mismatch between expected file info size and real file info size" +
                          $"[route - {videoInfo.RouteId}, quality {videoInfo.Quality}" +
                          $"expected size - {videoInfo.Size}, real size {fileInfo.Length}]");
            }
            
            // Raised on the UI thread for every outcome, including pause, cancel and failure, so
            // handlers should read GetVideoDownloadStatus.
            Execute.BeginOnUIThread(() =>
            {
                DownloadCompleted.Invoke(videoInfo.RouteId);
            });
        }

        /// <summary>
        /// Paused and Failed can resume only while the temp file exists; every other status returns
        /// false.
        /// </summary>
        private bool CanResumeVideoDownload(int routeId)
        {
            switch (GetVideoDownloadStatus(routeId))
            {
                case RouteVideoDownloadStatus.Paused:
                case RouteVideoDownloadStatus.Failed:
                    return ContainsTempVideoFile(routeId);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Does nothing if there is no entry, no token source (restored entries), or a cancellation
        /// already requested. Paused and KeepTempFile are set before Cancel, so they are in place
        /// when the downloader reacts: pause keeps the temp file and cancel drops it.
        /// </summary>
        private void CancelVideoDownload(int routeId, bool pause)
        {
            VideoDownloadData data = GetVideoDownloadData(routeId);
            if (data == null || data.CancellationTokenSource == null)
            {
                return;
            }
            
            if (!data.CancellationTokenSource.IsCancellationRequested)
            {
                data.Paused = pause;
                data.Downloader.KeepTempFile = pause;
                data.CancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Checks run in this order: no entry gives None; running gives Running, Pausing or
        /// Cancelling; a downloaded or not-modified result gives Done; a cancelled result gives
        /// Paused or Cancelled; anything else gives Failed.
        /// </summary>
        public RouteVideoDownloadStatus GetVideoDownloadStatus(int routeId)
        {
            VideoDownloadData data = GetVideoDownloadData(routeId);
            if (data == null)
            {
                return RouteVideoDownloadStatus.None;
            }

            if (data.Running)
            {
                if (data.CancellationTokenSource.IsCancellationRequested)
                {
                    return data.Paused ? RouteVideoDownloadStatus.Pausing : RouteVideoDownloadStatus.Cancelling;
                }
                
                return RouteVideoDownloadStatus.Running;
            }

            var status = data.Result.Status;
            if (status == DownloaderResultStatus.Downloaded || status == DownloaderResultStatus.NotModified)
            {
                return RouteVideoDownloadStatus.Done;
            }
            
            if (data.Result.IsCancelled)
            {
                return data.Paused ? RouteVideoDownloadStatus.Paused : RouteVideoDownloadStatus.Cancelled;
            }
            
            return RouteVideoDownloadStatus.Failed;
        }

        /// <summary>
        /// An unknown route gives a default progress object. A finished download reports its full
        /// Size, and any other reports the temp file length.
        /// </summary>
        public RouteVideoDownloadProgress GetVideoDownloadProgress(int routeId)
        {
            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            if (videoInfo == null)
            {
                return new RouteVideoDownloadProgress();
            }
            
            return new RouteVideoDownloadProgress
            {
                DownloadedBytes = GetVideoDownloadedBytes(routeId),
                TotalBytes = videoInfo.Size
            };
        }
        
        /// <summary>
        /// Returns -1 when the free space is unknown. Otherwise it subtracts the bytes still owed
        /// by every tracked route, including paused and cancelled ones. For example, 10 GB free and
        /// one 2 GB video with 0.5 GB done gives 8.5 GB. The result can be negative.
        /// </summary>
        public long GetFreeSpaceForVideoDownload()
        {
            long freeSpace = FilesystemUtils.GetFreeSpace();
            if (freeSpace == -1)
            {
                return -1;
            }

            foreach (int routeId in videoData.Keys)
            {
                long totalBytes = GetVideoInfo(routeId).Size;
                long downloadedBytes = GetVideoDownloadedBytes(routeId);
                
                freeSpace -= totalBytes - downloadedBytes;
            }

            return freeSpace;
        }
        
        public bool ContainsVideoFile(int routeId)
        {
            string path = GetVideoFilePath(routeId);
            return File.Exists(path);
        }

        /// <summary>
        /// Each route has its own directory from the dao with a fixed file name, and the temp file
        /// is the same path plus .part.
        /// </summary>
        public string GetVideoFilePath(int routeId)
        {
            return Path.Combine(AppConfig.DataDir, dao.GetVideoDirKey(routeId), "video.mp4");
        }
        
        private bool ContainsTempVideoFile(int routeId)
        {
            string path = GetVideoTmpFilePath(routeId);
            return File.Exists(path);
        }

        private string GetVideoTmpFilePath(int routeId)
        {
            return GetVideoFilePath(routeId) + TempExtension;
        }

        private VideoDownloadData GetVideoDownloadData(int routeId)
        {
            return videoData.TryGetValue(routeId, out VideoDownloadData data) ? data : null;
        }
        
        /// <summary>
        /// Returns 0 for an unknown route and the full expected Size for a finished one; otherwise
        /// it returns the current temp file length.
        /// </summary>
        private long GetVideoDownloadedBytes(int routeId)
        {
            RouteVideoInfo videoInfo = GetVideoInfo(routeId);
            if (videoInfo == null)
            {
                return 0;
            }

            if (GetVideoDownloadStatus(routeId) == RouteVideoDownloadStatus.Done)
            {
                return videoInfo.Size;
            }

            return GetVideoTempFileSize(routeId);
        }

        private long GetVideoTempFileSize(int routeId)
        {
            FileInfo fileInfo = new FileInfo(GetVideoTmpFilePath(routeId));
            return fileInfo.Exists ? fileInfo.Length : 0;
        }
        
        private RouteVideoInfo CreateVideoInfo(int routeId, RouteVideoData routeVideoData, SportFlags sports, string name)
        {
            return new RouteVideoInfo
            {
                RouteId = routeId,
                Url = routeVideoData.Url,
                Name = name,
                Size = routeVideoData.Size,
                Quality = routeVideoData.Quality,
                OpticalFlow = routeVideoData.IsOFlow,
                Sports = sports
            };
        }

        /// <summary>
        /// Pauses rather than cancels running downloads, so their temp files survive and Init can
        /// offer them for resume later.
        /// </summary>
        public void Dispose()
        {
            foreach (int routeId in videoData.Keys)
            {
                if (GetVideoDownloadStatus(routeId) != RouteVideoDownloadStatus.Running)
                {
                    continue;
                }
                
                PauseVideoDownload(routeId);   
            }
        }
    }
}
