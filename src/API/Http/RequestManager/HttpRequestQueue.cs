/*
 * Limits how many HTTP operations run at once on one HttpClient. AddOperation wraps each operation
 * in a handle, enqueues it and waits on the handle's event. After every enqueue and every removal,
 * Check runs under a lock on runningRequests, moves the next non-cancelled handle into the running
 * list and sets its event. Cancellation also sets the event, so a waiting caller wakes and throws
 * OperationCanceledException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Http.RequestManager
{
    public class HttpRequestQueue
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugWebRequestManagerOperations;

        private class RequestOperationHandle
        {
            public AsyncManualResetEvent DequeueEvent { get; }
            public IRequestOperation Operation { get; }

            public RequestOperationHandle(IRequestOperation operation)
            {
                Operation = operation;
                DequeueEvent = new AsyncManualResetEvent();

                // Registering Set on the token wakes the waiter as soon as the operation is
                // cancelled, even while it is still queued.
                operation.CancellationToken.Register(DequeueEvent.Set);
            }
        }

        private readonly ConcurrentQueue<RequestOperationHandle> queue = new ConcurrentQueue<RequestOperationHandle>();
        private readonly List<RequestOperationHandle> runningRequests = new List<RequestOperationHandle>();

        public HttpRequestQueue(QueueId queueId, int concurrentRequestLimit, HttpClient client)
        {
            QueueId = queueId;
            ConcurrentRequestLimit = concurrentRequestLimit;
            HttpClient = client;
        }

        public QueueId QueueId { get; }
        public int ConcurrentRequestLimit { get; }
        public HttpClient HttpClient { get; }

        public async Task<HttpResponseMessage> AddOperation(HttpRequestOperation operation)
        {
            var handle = new RequestOperationHandle(operation);

            try
            {
                CheckedOperationCancelled(operation);

                if (Debug)
                    log.Debug($"ENQUEUED (queue: {QueueId}): {operation}");

                Enqueue(handle);

                await handle.DequeueEvent.WaitAsync().ConfigureAwait(false);

                // Catches a wake-up caused by cancellation, or a cancel that raced with dequeuing,
                // before anything is sent.
                CheckedOperationCancelled(operation);

                if (Debug)
                    log.Debug($"STARTED (queue: {QueueId}): {operation}");

                var response = await operation.SendAsync(HttpClient).ConfigureAwait(false);
                
                // A cancel that arrives during the send still throws here, and the catch below
                // frees the slot.
                CheckedOperationCancelled(operation);

                RemoveAndCheck(handle);

                return response;
            }
            catch
            {
                // Every failure also frees the slot. Removing a handle that never started is
                // harmless, because List.Remove just returns false.
                RemoveAndCheck(handle);
                throw;
            }
        }

        private void RemoveAndCheck(RequestOperationHandle operation)
        {
            lock(runningRequests)
            {
                runningRequests.Remove(operation);
            }

            if (Debug)
                log.Debug($"FINISHED (queue: {QueueId}): {operation}");

            Check();
        }

        private void Enqueue(RequestOperationHandle operation)
        {
            queue.Enqueue(operation);
            Check();
        }

        private void Check()
        {
            lock(runningRequests)
            {
                // The queue is full; the next completion calls Check again.
                if(runningRequests.Count >= ConcurrentRequestLimit)
                    return;

                RequestOperationHandle operation;
                // Cancelled handles are dropped here without taking a slot.
                do
                {
                    if(!queue.TryDequeue(out operation))
                        return;
                }
                while(operation.Operation.IsCancelled);

                runningRequests.Add(operation);

                // Each Check starts at most one operation. For example, with a limit of 2 and
                // three enqueues, the first two start and the third waits for a completion.
                operation.DequeueEvent.Set();
            }
        }

        private void CheckedOperationCancelled(IRequestOperation operation)
        {
            if(operation.IsCancelled)
            {
                if (Debug)
                    log.Debug($"CANCELLED (queue: {QueueId}): {operation}");

                throw new OperationCanceledException(operation.CancellationToken);
            }
        }
    }
}
