/*
 * Runs one HttpWebRequest with the asynchronous Begin/End pattern and copies the response body
 * into a stream made by the supplied factory. SendAsync awaits doneEvent. It is set when the body
 * ends, a read fails, the request fails, or a timeout or cancellation shuts the operation down.
 * The request's own Timeout and ReadWriteTimeout are saved at construction and enforced here by
 * thread-pool waits, first on the response and then on each read. Callbacks record the outcome in
 * fields, which SendAsync turns into a result or an exception after the wait.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
	/// <summary>
	/// Class processing the asynchronous HTTP receipt request.
	/// </summary>
	public class HttpWebRequestOperation : RequestOperation<WebResponse>, IDisposable
	{
		/// <summary>
		/// Each read fills at most this many bytes; a 2,500-byte body takes at least three reads,
		/// and a final read of 0 bytes ends the copy.
		/// </summary>
		private const int BufferSize = 1024;
		private readonly byte[] buffer;
		private readonly HttpWebRequest request;
		private Stream responseStream;
		private Stream outputStream;
		private readonly AsyncManualResetEvent doneEvent;
		private Exception exception;
		private bool timedOut;
		private bool disposed;
		private WebResponse response;
		private readonly Func<Stream> createOutStream;
		
		private RegisteredWaitHandle registeredWaitHandle;
		private RegisteredWaitHandle responseWaitHandle;

		private readonly int timeout;
		private readonly int readTimeout;
		
		public HttpWebRequestOperation(HttpWebRequest webRequest, Func<Stream> outStreamDelegate, CancellationToken cancellationToken): base(cancellationToken)
		{
			request = webRequest ?? throw new ArgumentNullException(nameof(webRequest));
			createOutStream = outStreamDelegate ?? throw new ArgumentNullException(nameof(createOutStream));
			buffer = new byte[BufferSize];
			doneEvent = new AsyncManualResetEvent(false);

			// Saved before SendAsync sets both to Infinite, so these millisecond values still
			// limit the wait for the response and for each read.
			timeout = request.Timeout;
			readTimeout = request.ReadWriteTimeout;
		}

		public override async Task<WebResponse> SendAsync()
		{
			if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

	        if (RequestSend)
	        {
		        throw new InvalidOperationException($"Request operation in wrong state {this}");
	        }

	        requestSend = true;

	        if (CancellationToken.IsCancellationRequested)
	        {
		        CancellationToken.ThrowIfCancellationRequested();
	        }

	        request.Timeout = Timeout.Infinite;
	        request.ReadWriteTimeout = Timeout.Infinite;

	        // Cancellation aborts the request and, once the body is being read, closes the streams
	        // and sets doneEvent so SendAsync wakes.
	        CancellationToken.Register(() =>
	        {
		        request.Abort();

		        if (responseStream != null)
		        {
			        CancelResponseRead();
		        }
	        });
	        
	        var asyncRequest = request.BeginGetResponse(RespCallback, this);
	        responseWaitHandle = ThreadPool.RegisterWaitForSingleObject(asyncRequest.AsyncWaitHandle, ResponseTimeoutCallback, this, timeout, true);
	        await doneEvent.WaitAsync().ConfigureAwait(false);
	        
	        // The order decides the exception: cancellation wins over timeout, and timeout wins
	        // over the stored error. A timed-out response wait aborts the request, and the abort
	        // error from EndGetResponse is also stored.
	        CancellationToken.ThrowIfCancellationRequested();

	        if (timedOut)
	        {
		        throw new WebException("HttpWebRequestOperation timed out", WebExceptionStatus.Timeout);
	        }

	        if (exception != null)
	        {
		        throw exception;
	        }
	        
	        return response;
		}

		private void RespCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				// End the operation
				response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
				responseStream = response.GetResponseStream();
				
				if (outputStream == null)
				{
					outputStream = createOutStream();
				}
				
				var asyncRead = responseStream.BeginRead(buffer, 0, BufferSize, ReadCallBack, this);
				registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(asyncRead.AsyncWaitHandle, ReadTimeoutCallback, this, readTimeout, true);
			}
			catch (Exception e)
			{
				exception = e;
				doneEvent.Set();
			}
		}

		private void ReadCallBack(IAsyncResult asyncResult)
		{
			try
			{
				// End the Asynchronous read
				int readed = responseStream.EndRead(asyncResult);

				// EndRead returns 0 at the end of the stream; that path closes everything and
				// completes the operation with no error.
				if (readed > 0)
				{
					outputStream.Write(buffer, 0, readed);
					var asyncRead = responseStream.BeginRead(buffer, 0, BufferSize, ReadCallBack, this);
					registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(asyncRead.AsyncWaitHandle, ReadTimeoutCallback, this, readTimeout, true);
				}
				else
				{
					CancelResponseRead();
				}
			}
			catch (Exception e)
			{
				exception = e;
				CancelResponseRead();
			}
		}

		private void ResponseTimeoutCallback(object state, bool isTimedOut)
		{
			// The wait is registered to run only once; unregistering it and clearing the field
			// lets Dispose skip it.
			responseWaitHandle?.Unregister(null);
			responseWaitHandle = null;
			
			if (isTimedOut)
			{
				// Abort the request
				timedOut = true;
				request.Abort();
			}
		}

		private void ReadTimeoutCallback(object state, bool isTimedOut)
		{
			registeredWaitHandle?.Unregister(null);
			registeredWaitHandle = null;
			
			if (isTimedOut)
			{
				// Abort the request
				timedOut = true;
				CancelResponseRead();
			}
		}

		private void CancelResponseRead()
		{
			FreeResources();
			doneEvent.Set();
		}

		/// <see cref="IDisposable.Dispose"/>
		public void Dispose()
		{
			responseWaitHandle?.Unregister(null);
			registeredWaitHandle?.Unregister(null);
			FreeResources();
			disposed = true;
		}

		/// <summary>
		/// Each close is wrapped separately because any of these fields may still be null. For
		/// example, a request that failed before a response arrived leaves them unset, and one
		/// failing close must not skip the others.
		/// </summary>
		private void FreeResources()
		{
			try
			{
				response.Close();
			}
			catch
			{
				//Nothing
			}
			
			try
			{
				responseStream.Close();
			}
			catch
			{
				//Nothing
			}
			
			try
			{
				outputStream.Close();
			}
			catch
			{
				//Nothing
			}
		}

		public override string ToString()
		{
			return $"{request.Method} {request.RequestUri.LocalPath} {RequestSend}";
		}
	}
}
