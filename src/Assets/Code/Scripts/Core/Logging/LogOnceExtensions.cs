/*
 * Suppresses repeated log calls by keeping their hashes in one static set shared by all loggers.
 * Once returns the logger the first time a hash is seen and null after that, which lets calls be
 * chained conditionally. WarnOnceOrDebug builds on this. Remove and Clear forget hashes so that
 * messages log again.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;

namespace PeldaRia.Logging
{
    public static class LogOnceExtension
    {
        /// <summary>
        /// Keyed only by hash, so two different argument sets with equal hashes suppress each
        /// other.
        /// </summary>
        private static readonly HashSet<int> logged = new HashSet<int>();
        
        public static NLogger Once(this NLogger logger, int hash)
        {
            if (logged.Contains(hash))
            {
                return null;
            }

            logged.Add(hash);

            return logger;
        }

        public static NLogger Once(this NLogger logger, params object[] objects)
        {
            if (logger == null)
            {
                return null;
            }

            // If CountHash returns null, the result is null and the message is never logged.
            int? hash = Util.CountHash(objects);

            if (hash != null)
            {
                return Once(logger, (int) hash);
            }
            return null;
        }

        public static void WarnOnceOrDebug(this NLogger log, Exception e, bool debug, Func<string> messageCreator, params object[] hashObjects)
        {
            // For example, the first call with given objects warns, and later calls log at debug
            // only if debug is true. messageCreator runs only when something is logged.
            NLogger warnLogger = Once(log, hashObjects);
            if (warnLogger != null)
            {
                warnLogger.Warn(e, messageCreator(), Array.Empty<object>());
            }
            else
            {
                if (debug)
                {
                    log.Debug(e, messageCreator(), Array.Empty<object>());
                }
            }
        }

        public static void Clear()
        {
            logged.Clear();
        }

        public static void Remove(int hash)
        {
            logged.Remove(hash);
        }

        /// <summary>
        /// Hashes exactly as Once(params) does, so passing the same objects re-arms that message.
        /// </summary>
        public static void Remove(params object[] objects)
        {
            int? hash = Util.CountHash(objects);

            if (hash != null)
            {
                logged.Remove((int) hash);
            }
        }
    }
}
