/*
 * Routes each request to one of a fixed set of named queues. Each queue has its own HttpClient
 * from the factory and its own limit on concurrent requests. The dictionary is filled only in the
 * constructor and is only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Sydenor.Backend.Http.RequestManager
{
    [UsedImplicitly]
    public class HttpRequestManager
    {
        private readonly Dictionary<QueueId, HttpRequestQueue> queues;

        public HttpRequestManager(IHttpClientFactory factory)
        {
            queues = new Dictionary<QueueId, HttpRequestQueue>();

            // Main's int.MaxValue limit leaves it effectively uncapped. NetworkChecking runs one
            // request at a time and Videos runs two.
            AddQueue(QueueId.Main, int.MaxValue, factory.CreateWithUA());
            AddQueue(QueueId.Videos, 2, factory.CreateWithUA());
            AddQueue(QueueId.Jerseys, 10, factory.CreateWithUA());
            AddQueue(QueueId.Models, 10, factory.CreateWithUA());
            AddQueue(QueueId.Panoramas, 10, factory.CreateWithUA());
            AddQueue(QueueId.ServiceRequests, 5, factory.CreateWithUA());
            AddQueue(QueueId.NetworkChecking, 1, factory.CreateWithUA());
        }

        public Task<HttpResponseMessage> AddOperation(HttpRequestOperation operation, QueueId queueId)
        {
            return GetQueue(queueId).AddOperation(operation);
        }

        private void AddQueue(QueueId queueId, int concurrentRequestLimit, HttpClient client)
        {
            if(queues.ContainsKey(queueId))
                throw new ArgumentException($"Download queue {queueId} has already been added.", nameof(queueId));

            queues.Add(queueId, new HttpRequestQueue(queueId, concurrentRequestLimit, client));
        }

        private HttpRequestQueue GetQueue(QueueId queueId)
        {
            // An id without a queue throws ArgumentException; there is no fallback queue.
            if(!queues.ContainsKey(queueId))
                throw new ArgumentException($"Queue {queueId} not found.", nameof(queueId));

            return queues[queueId];
        }
    }
}
