/*
 * Routes request operations to named RequestQueue instances, each limiting how many of its
 * operations run at once. The constructor builds four queues, and callers pick one by id through
 * AddOperation, which returns the queue's task. Queues are added only in the constructor, so the
 * dictionary does not change after construction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// class managing all asynchronous requests to CDN and a Backend.
    /// </summary>
    [UsedImplicitly]
    public class WebRequestManager
    {

	    public const string MainQueueId = "main";
	    public const string JerseyQueueId = "jerseys";
	    public const string ModelQueueId = "models";
	    public const string PanoramaQueueId = "panoramas";

	    private readonly Dictionary<string, RequestQueue> queues;

        public WebRequestManager()
        {
            queues = new Dictionary<string, RequestQueue>();
	        // Int32.MaxValue lets every main-queue operation start at once; the other three queues
	        // each run at most 5.
	        AddQueue(MainQueueId, Int32.MaxValue);
	        AddQueue(JerseyQueueId, 5);
	        AddQueue(ModelQueueId, 5);
	        AddQueue(PanoramaQueueId, 5);
        }

	    public Task<T> AddOperation<T>(RequestOperation<T> operation, string queueId)
	    {
		    return GetQueue(queueId).AddOperation(operation);
	    }

	    private void AddQueue(string queueId, int concurrentRequestLimit)
	    {
		    // Adding an id that is already present throws.
		    if (queues.ContainsKey(queueId))
		    {
			    throw new ArgumentException($"Download queue {queueId} has already been added.", nameof(queueId));
		    }

		    var queue = new RequestQueue(queueId, concurrentRequestLimit);
		    queues.Add(queueId, queue);
	    }
	    
	    private RequestQueue GetQueue(string queueId)
	    {
		    // A null id falls back to the main queue; an unknown id throws ArgumentException.
		    if (queueId == null)
		    {
			    queueId = MainQueueId;
		    }
		    
		    if (!queues.ContainsKey(queueId))
		    {
			    throw new ArgumentException($"Queue {queueId} not found.", nameof(queueId));
		    }

		    return queues[queueId];
	    }
    }
}
