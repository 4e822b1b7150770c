/*
 * Holds the outcome of one download: a status plus, for errors, a text and an optional HTTP status
 * code, created through the static factories.
 */
using System.Net;

namespace Sydenor.Backend.Http {
	public class DownloaderResult {
		public DownloaderResultStatus Status { get; private set; }
		
		/// <summary>
		/// Only HttpError and IOError count as errors; NetworkIOError, NotModified, Downloaded and
		/// Cancelled all give false.
		/// </summary>
		public bool IsError => this.Status == DownloaderResultStatus.HttpError || this.Status == DownloaderResultStatus.IOError;
		public bool IsCancelled => this.Status == DownloaderResultStatus.Cancelled;

		public string ErrorText { get; private set; }
		public HttpStatusCode? ErrorCode { get; private set; }

		/// <summary>
		/// The status code stays null when omitted, as it is for errors built from exceptions.
		/// </summary>
		public static DownloaderResult CreateError(DownloaderResultStatus status, string errorText, HttpStatusCode? errorCode = default) {
			return new DownloaderResult {
				Status = status,
				ErrorText = errorText,
				ErrorCode = errorCode,
			};
		}

		public static DownloaderResult CreateCached() {
			return new DownloaderResult {
				Status = DownloaderResultStatus.NotModified,
			};
		}

		public static DownloaderResult CreateDownloaded() {
			return new DownloaderResult {
				Status = DownloaderResultStatus.Downloaded,
			};
		}

		public static DownloaderResult CreateCancelled() {
			return new DownloaderResult {
				Status = DownloaderResultStatus.Cancelled,
			};
		}
		
	}
}
