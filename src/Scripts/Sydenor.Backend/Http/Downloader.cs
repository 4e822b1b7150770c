/*
 * Base for HTTP GET downloads that stream the response body into a stream supplied by the caller,
 * with optional retries that resume after the last byte written. DownloadAsync builds the
 * parameters for each attempt. ProcessDownloadAsync sends the request through the shared
 * HttpRequestManager queue and turns the response, or any exception, into a DownloaderResult,
 * while the response callback in SendRequestAsync does the copying. ETag and LastModified persist
 * between downloads so that a request from offset zero is conditional. downloadedBytes is read and
 * written through Interlocked, so progress can be polled from other threads.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Http.RequestManager;
using PeldaRia.Logging;
using UnityEngine.Assertions;
using UnityEngine.Networking;

namespace Sydenor.Backend.Http {
	public abstract class Downloader {
		private static readonly NLogger log = SydenorLogger.GetLogger();
		public const int DefaultBufferSize = 4096;
		public static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(20.0);
		public TimeSpan RequestTimeout { get; set; } = DefaultRequestTimeout;
		private readonly HttpRequestManager httpRequestManager;

		private long downloadedBytes;
		private readonly Func<Stream> createOutStream;
		/// <summary>
		/// Set while a response body is being written and reset to null at the start of each
		/// request; it is used only to name the target in IO error logs.
		/// </summary>
		private Stream outStream;

		protected Downloader(Uri requestUri, Func<Stream> outStreamDelegate) {
			RequestUri = requestUri ?? throw new ArgumentNullException("requestUri");
			this.createOutStream = outStreamDelegate ?? throw new ArgumentNullException("outStream");

			this.httpRequestManager = IoC.Get<HttpRequestManager>();
		}
		public DownloaderRetryPolicy RetryPolicy { get; set; }

		public Uri RequestUri { get; }
		public string ETag { get; internal set; }
		public DateTimeOffset? LastModified { get; internal set; }
		public long ContentLength { get; private set; }

		/// <summary>
		/// Counts from the range start, not from zero: resuming at 1000 and writing 500 bytes reads
		/// 1500.
		/// </summary>
		public long DownloadedBytes => Interlocked.Read(ref this.downloadedBytes);
		

		protected string OutStreamName { get; set; }

		public virtual async Task<DownloaderResult> DownloadAsync(QueueId queueId, long from, CancellationToken token) {
			if (RetryPolicy == null) {
				var requestParams = new RequestMessageParams(RequestTimeout, from);
				return await ProcessDownloadAsync(queueId, requestParams, token);
			}
			else {
				// The retry path seeds downloadedBytes with from, and each attempt resumes at its
				// current value, so an instance that has already counted bytes throws here.
				if (this.DownloadedBytes != 0) {
					throw new InvalidOperationException($"Unable to resume downloader, need to create a fresh one: {RequestUri}");
				}

				Interlocked.Exchange(ref this.downloadedBytes, from);
				return await RetryPolicy.SendRequest((i, cToken) => {
					// The timeout grows with the attempt index i: with the default 20 s, i = 2
					// gives 30 s.
					TimeSpan timeout = TimeSpan.FromSeconds(RequestTimeout.TotalSeconds + i * 5);
					// Each attempt requests only the bytes after those already written, so a
					// failed attempt continues where it stopped instead of starting over.
					var requestParams = new RequestMessageParams(timeout, this.DownloadedBytes);
					return ProcessDownloadAsync(queueId, requestParams, cToken);
				}, token);
			}
		}

		protected static Uri CreateUri(string requestUri) {
			if (string.IsNullOrEmpty(requestUri)) {
				throw new ArgumentNullException("requestUri");
			}

			return new Uri(requestUri);
		}

		private async Task<HttpResponseMessage> SendRequestAsync(QueueId queueId, RequestMessageParams requestParams, CancellationToken token) {
			this.outStream = null;
			// Validator headers are added only to a request from offset zero; a ranged request
			// never carries them.
			bool isFirstRequest = requestParams.ByteOffset == 0;

			var request = new HttpRequestMessage(HttpMethod.Get, RequestUri);
			request.SetTimeout(requestParams.Timeout);

			if (requestParams.ByteOffset != 0) {
				request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(requestParams.ByteOffset, null);
			}

			if (isFirstRequest) {
				if (!string.IsNullOrEmpty(ETag)) {
					request.Headers.IfNoneMatch.TryParseAdd(ETag);
				}

				request.Headers.IfModifiedSince = LastModified;
			}

			// ResponseHeadersRead lets ResponseDelegate stream the body in 4096-byte chunks
			// instead of buffering all of it.
			var httpOperation = new HttpRequestOperation(request, HttpCompletionOption.ResponseHeadersRead, token) {
				ResponseDelegate = async (resp) => {
					// The total size is the remaining length plus the offset, so 500 bytes
					// remaining from offset 1000 gives 1500; a missing Content-Length header
					// yields 0.
					this.ContentLength = resp.Content.Headers?.ContentLength + requestParams.ByteOffset ?? 0;
					// ETag and Last-Modified are stored whenever a response has them, before the
					// status check, so 304 and error replies can update them too.
					string etag = resp.Headers.ETag?.Tag;
					if (etag != null) {
						ETag = etag;
					}

					DateTimeOffset? lastModified = resp.Content.Headers?.LastModified;
					if (lastModified != null) {
						LastModified = lastModified;
					}

					// Nothing is written for a non-success status, including 304, so the output
					// stream is not opened then.
					if (!resp.IsSuccessStatusCode) {
						return;
					}

					// A new stream is created for each response and disposed when copying ends;
					// the counter is reset to the offset first, so bytes from an earlier partial
					// attempt are not counted twice.
					using (this.outStream = this.createOutStream()) {
						Interlocked.Exchange(ref this.downloadedBytes, requestParams.ByteOffset);

						using (var stream = await resp.Content.ReadAsStreamAsync()) {
							// The read timeout uses the base RequestTimeout, not the longer
							// timeout of the current attempt.
							if (stream.CanTimeout)
								stream.ReadTimeout = (int)RequestTimeout.TotalMilliseconds;

							var buffer = new byte[Downloader.DefaultBufferSize];
							int bytesRead;
							while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(continueOnCapturedContext: false)) > 0) {
								await this.outStream.WriteAsync(buffer, 0, bytesRead, token).ConfigureAwait(continueOnCapturedContext: false);
								Interlocked.Add(ref this.downloadedBytes, bytesRead);
							}
						}
					}
				}
			};

			return await this.httpRequestManager.AddOperation(httpOperation, queueId).ConfigureAwait(false);
		}

		private async Task<DownloaderResult> ProcessDownloadAsync(QueueId queueId, RequestMessageParams requestParams, CancellationToken token) {
			try {
				using (HttpResponseMessage response = await SendRequestAsync(queueId, requestParams, token)) {
					// A 304 maps to a cached result, any 2xx to downloaded, and any other status
					// to HttpError with its code and reason phrase.
					if (response.StatusCode == HttpStatusCode.NotModified) {
						return DownloaderResult.CreateCached();
					}

					if (response.IsSuccessStatusCode) {
						return DownloaderResult.CreateDownloaded();
					}

					if (log.IsDebugEnabled) {
						log.Debug($"Cannot download: {RequestUri}, code: {(int)response.StatusCode}, reason: {response.ReasonPhrase}");
					}

					return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, response.ReasonPhrase, response.StatusCode);
				}
			}
			catch (HttpRequestException exc) {
				if (log.IsDebugEnabled) {
					log.Info($"Network disconnected for: {RequestUri} error: {exc.Message}");
				}

				return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, exc.Message);
			}
			catch (TimeoutException ex) {
				if (log.IsDebugEnabled) {
					log.Info($"Request timeout for: {RequestUri} detail: {ex.Message}");
				}

				return DownloaderResult.CreateError(DownloaderResultStatus.NetworkIOError, ex.Message);
			}
			catch (WebException ex) {
				if (ex.Status == WebExceptionStatus.Timeout) {
					if (log.IsDebugEnabled) {
						log.Info($"Downloading content timeout for: {RequestUri} detail: {ex.Message}");
					}

					return DownloaderResult.CreateError(DownloaderResultStatus.NetworkIOError, ex.Message);
				}

				log.Warn(ex, $"Web error for: {RequestUri} detail: {ex.Message} status: {ex.Status}");
				return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, ex.Message);
			}
			catch (System.Threading.Tasks.TaskCanceledException ex) {
				if (log.IsDebugEnabled) {
					log.Info($"Request cancelled for: {RequestUri} detail: {ex.Message}");
				}

				return DownloaderResult.CreateCancelled();
			}
			catch (System.OperationCanceledException ex) {
				if (log.IsDebugEnabled) {
					log.Info($"Operation cancelled for: {RequestUri} detail: {ex.Message}");
				}

				return DownloaderResult.CreateCancelled();
			}
			catch (IOException ex) {
				log.Warn(ex, $"Cannot write file: " + GetOutStreamName());
				return DownloaderResult.CreateError(DownloaderResultStatus.IOError, ex.Message);
			}
			catch (UnauthorizedAccessException ex) {
				log.Warn(ex, $"Cannot access file: " + GetOutStreamName());
				return DownloaderResult.CreateError(DownloaderResultStatus.IOError, ex.Message);
			}
			catch (Exception ex) {
				log.Warn(ex, $"Unexpected error for: {RequestUri} detail: {ex.Message}");
				return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, ex.Message);
			}
		}

		/// <summary>
		/// Returns the explicit OutStreamName if set, then a FileStream's path, then the stream's
		/// type name, and "-" when no stream is open.
		/// </summary>
		private string GetOutStreamName() {
			if (!string.IsNullOrEmpty(this.OutStreamName)) {
				return this.OutStreamName;
			}

			if (this.outStream != null) {
				if (this.outStream is FileStream fileStream) {
					return fileStream.Name;
				}

				return this.outStream.GetType().ToString();
			}

			return "-";
		}

		/// <summary>
		/// Bundles the timeout and start offset that DownloadAsync passes to SendRequestAsync for
		/// each attempt.
		/// </summary>
		private readonly struct RequestMessageParams {
			public RequestMessageParams(TimeSpan timeout, long byteOffset) {
				this.Timeout = timeout;
				this.ByteOffset = byteOffset;
			}

			public TimeSpan Timeout { get; }
			public long ByteOffset { get; }
		}
	}
}
