/*
 * Downloads a URL to a file by way of a side file named as the path plus ".part", opened in append
 * mode so that a resumed attempt extends it. After the base download finishes, ProcessResult
 * replaces the target file on success, leaves both files as they are on NotModified, and otherwise
 * deletes the partial file unless KeepTempFile is set. A file error during that step becomes an
 * IOError result.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Http {
	public class DownloaderToFile : Downloader {
		private static readonly NLogger log = SydenorLogger.GetLogger();
		/// <summary>
		/// Lock objects keyed by lower-cased path; because the dictionary belongs to the instance,
		/// they order file operations only within this downloader.
		/// </summary>
		private readonly ConcurrentDictionary<string, object> pathLocks = new ConcurrentDictionary<string, object>();

		/// <summary>
		/// The base call runs before the null check below, and concatenating null gives ".part"
		/// without throwing, so the check here is what rejects a missing path.
		/// </summary>
		public DownloaderToFile(string requestUri, string filePath) : base(CreateUri(requestUri), CreateStreamFunction(CreateTmpFilePath(filePath), DefaultBufferSize)) {
			if (string.IsNullOrEmpty(filePath)) {
				throw new ArgumentNullException("filePath");
			}

			FilePath = filePath;

			TmpFilePath = CreateTmpFilePath(filePath);
			OutStreamName = this.TmpFilePath;

			KeepTempFile = false;
		}

		public string FilePath { get; }
		public string TmpFilePath { get; }
		public bool KeepTempFile { get; set; }

		public async Task<DownloaderResult> DownloadAsync(QueueId queueId = QueueId.Main) {
			return await DownloadAsync(queueId, 0, CancellationToken.None);
		}

		public async Task<DownloaderResult> DownloadAsync(QueueId queueId, CancellationToken token) {
			return await DownloadAsync(queueId, 0, token);
		}

		public override async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken token) {
			DownloaderResult result = await base.DownloadAsync(queueId, from, token);
			try {
				this.ProcessResult(result);
			}
			catch (Exception error) {
				return DownloaderResult.CreateError(DownloaderResultStatus.IOError, error.Message);
			}
			return result;
		}

		private static Func<Stream> CreateStreamFunction(string path, int bufferSize) {
			// Append mode keeps bytes from earlier attempts, and ranged requests then write the
			// rest after them.
			return () => new FileStream(
				path,
				FileMode.Append,
				FileAccess.Write,
				FileShare.None,
				bufferSize,
				FileOptions.Asynchronous);
		}

		private static string CreateTmpFilePath(string filePath) {
			return filePath + ".part";
		}

		public void CheckFile() {
			// Without the final file, the stored validators could get a 304 reply that writes
			// nothing, so they are cleared to force a full download.
			if (!File.Exists(FilePath)) {
				this.ETag = null;
				this.LastModified = null;
			}
		}

		private void ProcessResult(DownloaderResult result) {
			switch (result.Status) {
				case DownloaderResultStatus.Downloaded:
					MoveTmpFile();
					break;

				case DownloaderResultStatus.NotModified:
					break;

				default:
					if (!this.KeepTempFile) {
						DeleteTmpFile();
					}

					break;
			}
		}

		private void MoveTmpFile() {
			try {
				// The target is deleted first because File.Move fails when the destination exists;
				// locks are taken on the target path first, then on the part file.
				lock (GetPathLock(FilePath)) {
					File.Delete(FilePath);
					lock (GetPathLock(this.TmpFilePath)) {
						File.Move(this.TmpFilePath, FilePath);
					}
				}
			}
			catch (Exception error) {
				log.Error(error, $"MoveTmpFile failed for: {this.TmpFilePath}");
				// Rethrown so that DownloadAsync turns it into an IOError result.
				throw;
			}
		}

		private void DeleteTmpFile() {
			lock (GetPathLock(this.TmpFilePath)) {
				FileUtils.DeleteFile(this.TmpFilePath);
			}
		}

		private object GetPathLock(string path) {
			// use lower case for key to avoid in-consistencies in filepath spelling on windows
			path = path.ToLowerInvariant();
			return this.pathLocks.GetOrAdd(path, (p) => new object());
		}
	}
}
