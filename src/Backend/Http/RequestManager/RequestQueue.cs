/*
 * Limits how many request operations run at once. AddOperation parks each operation in a FIFO
 * queue, waits until Check moves it into runningRequests and sets its event, sends it, and then
 * frees its slot. Check runs under a lock on runningRequests after every enqueue and every
 * removal, so a finished, failed or cancelled operation lets the next waiting one start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using PeldaRia;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
    public class RequestQueue
    {
        /// <summary>
        /// Logging happens only when both the debug level and the config switch are on.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugWebRequestManagerOperations;
        private static readonly AiUnity.NLog.Core.NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();

        private readonly ConcurrentQueue<RequestOperationHandle> queue = new ConcurrentQueue<RequestOperationHandle>();
        private readonly List<RequestOperationHandle> runningRequests = new List<RequestOperationHandle>();
        
        private class RequestOperationHandle
        {
            public AsyncManualResetEvent DequeueEvent { get; }
            public IRequestOperation Operation { get; }

            public RequestOperationHandle(IRequestOperation operation)
            {
                Operation = operation;
                DequeueEvent = new AsyncManualResetEvent(false);
                // Cancelling the token also sets the event, so a queued caller wakes at once and
                // throws from the recheck instead of waiting for a slot.
                operation.CancellationToken.Register(DequeueEvent.Set);
            }
        }
        
        
        public RequestQueue(string queueId, int concurrentRequestLimit)
        {
            QueueId = queueId ?? throw new ArgumentNullException(nameof(queueId));
            ConcurrentRequestLimit = concurrentRequestLimit;
        }

        public string QueueId { get; }
        public int ConcurrentRequestLimit { get; }

	    public async Task<T> AddOperation<T>(RequestOperation<T> operation)
	    {
		    var handle = new RequestOperationHandle(operation);

		    try
		    {
			    CheckedOperationCancelled(operation);
			    CheckedOperationState(operation);

			    if (Debug)
			    {
				    log.Debug($"ENQUEUED (queue: {QueueId}): {operation}");
			    }
			    
			    Enqueue(handle);
			    await handle.DequeueEvent.WaitAsync().ConfigureAwait(false);

			    // Rechecked because the event may have been set by cancellation rather than by
			    // Check.
			    CheckedOperationCancelled(operation);
			    CheckedOperationState(operation);

			    if (Debug)
			    {
				    log.Debug($"STARTED (queue: {QueueId}): {operation}");
			    }

			    var result = await operation.SendAsync().ConfigureAwait(false);
			    CheckedOperationCancelled(operation);
			    RemoveAndCheck(handle);
			    return result;
		    }
		    catch
		    {
			    // Also runs when the operation is cancelled while still queued; Remove then finds
			    // nothing, and Check drops the handle later when it dequeues it.
			    RemoveAndCheck(handle);
				throw;
		    }
	    }

	    private void RemoveAndCheck(RequestOperationHandle operation)
	    {
		    lock (runningRequests)
		    {
			    runningRequests.Remove(operation);
		    }
		    
		    if (Debug)
		    {
			    log.Debug($"FINISHED (queue: {QueueId}): {operation}");
		    }

		    Check();
	    }

	    private void Enqueue(RequestOperationHandle operation)
	    {
			queue.Enqueue(operation);
			Check();
	    }

	    private void Check()
	    {
		    lock (runningRequests)
		    {
			    while (runningRequests.Count < ConcurrentRequestLimit)
			    {
				    if (!queue.TryDequeue(out var handle))
				    {
					    return;
				    }

				    // A cancelled handle is discarded without taking a slot.
				    if (handle.Operation.IsCancelled)
				    {
					    continue;
				    }

				    runningRequests.Add(handle);
				    handle.DequeueEvent.Set();
				    // Starts at most one operation per call; with a limit of 5, each of five
				    // enqueues starts its own operation, and a sixth stays queued until a removal
				    // frees a slot and calls Check.
				    return;
			    }
		    }
	    }

	    private void CheckedOperationCancelled(IRequestOperation operation)
	    {
		    if (operation.IsCancelled)
		    {
			    if (Debug)
			    {
				    log.Debug($"CANCELLED (queue: {QueueId}): {operation}");
			    }
			    throw new OperationCanceledException(operation.CancellationToken);
		    }
	    }

	    private void CheckedOperationState(IRequestOperation operation)
	    {
		    if (operation.RequestSend)
		    {
			    var message = $"WRONG OPERATION STATE  - (queue: {QueueId}): {operation}";
			    if (Debug)
			    {
				    log.Debug(message);
			    }
				throw new InvalidOperationException(message);
		    }
	    }
    }
}
