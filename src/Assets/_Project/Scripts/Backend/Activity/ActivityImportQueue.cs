/*
 * Holds local activity ids that are waiting to be sent, behind an ExpRetryCheck that controls when
 * the next one may be taken. SetFailed marks the check as just run after a failed send, and
 * ResetCheck clears it after a successful one. Every method locks the queue object, so retryCheck
 * is only touched under that same lock.
 */
using System.Collections.Generic;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Activity
{
    public class ActivityImportQueue
    {
        /// <summary>
        /// Returns -1 when the queue is empty or the retry check says it is too soon, and the id
        /// stays queued in that case.
        /// </summary>
        public int CheckAndDequeue()
        {
            lock (importQueue)
            {
                if (importQueue.Count <= 0)
                {
                    return -1;
                }

                if (!retryCheck.CheckRetry())
                {
                    return -1;
                }

                return importQueue.Dequeue();
            }
        }

        public void Enqueue(int localId)
        {
            lock (importQueue)
            {
                importQueue.Enqueue(localId);
            }
        }

        public void SetFailed()
        {
            lock (importQueue)
            {
                retryCheck.SetJustRan();
            }
        }

        public void ResetCheck()
        {
            lock (importQueue)
            {
                retryCheck.Reset();
            }
        }

        /// <summary>
        /// Rotates the queue one full turn and re-enqueues every id except the given one, so the
        /// order of the rest is kept. Every copy of a duplicated id is dropped.
        /// </summary>
        public void Remove(int id)
        {
            lock (importQueue)
            {
                var size = importQueue.Count;
                for (var i = 0; i < size; i++)
                {
                    var v = importQueue.Dequeue();
                    if (v != id)
                    {
                        importQueue.Enqueue(v);
                    }
                }
            }
        }

        private readonly Queue<int> importQueue = new Queue<int>();

        private readonly ExpRetryCheck retryCheck = new ExpRetryCheck(6, 10, false);
    }
}
