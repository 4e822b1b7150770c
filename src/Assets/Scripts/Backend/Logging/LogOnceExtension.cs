/*
 * Extension methods on NLogger that let a message be logged only the first time a given hash
 * appears, either once per user or once per app run. Each gate computes a hash from the caller's
 * objects and asks the LogOnceManager to check and record it, then returns the logger if the hash
 * was new and null if not, so callers can chain with ?. and skip the call. The WarnOnce…OrDebug
 * helpers log at Warn the first time and, when debug is set, at Debug on later calls. ClearUser
 * and ClearApp tell the manager to forget its recorded hashes.
 */
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using System;
using System.Security.Cryptography;

namespace Sydenor.Backend.Logging
{
    public static class LogOnceExtension
    {
        /// <summary>
        /// Resolved through IoC when the class is first used; the setter lets another manager
        /// replace it.
        /// </summary>
        public static LogOnceManager Manager { get; set; } = IoC.Get<LogOnceManager>();

        #region once per user

        /// <summary>
        /// Returns null when the manager's check-and-add reports false, so a repeated hash yields
        /// no logger.
        /// </summary>
        private static NLogger OncePerUser(this NLogger logger, int hash)
        {
            if (!Manager.CheckAndAddLogPerUser(hash))
            {
                return null;
            }
            return logger;
        }

        public static NLogger OncePerUser(this NLogger logger, params object[] objects)
        {
            if (logger == null)
            {
                return null;
            }
            // When CountHash yields no value, the method returns null, so nothing is logged for
            // these objects.
            int? hash = Util.CountHash(objects);
            if (hash.HasValue)
            {
                return OncePerUser(logger, hash.Value);
            }
            return null;
        }

        /// <summary>
        /// messageCreator is only invoked on a branch that logs, so the message is not built when
        /// neither Warn nor Debug applies.
        /// </summary>
        public static void WarnOncePerUserOrDebug(this NLogger log, Exception e, bool debug, Func<string> messageCreator, params object[] hashObjects)
        {
            NLogger nlogger = log.OncePerUser(hashObjects);
            // Log Warn once per user stats
            if (nlogger != null)
            {
                nlogger.Warn(e, messageCreator());
            }
            else if (debug)
            {
                // Log as Debug always
                log.Debug(e, messageCreator());
            }
        }

        public static void ClearUser()
        {
            Manager.ClearUserHashes();
        }

        #endregion

        #region once per app

        private static NLogger OncePerApp(this NLogger logger, int hash)
        {
            if (!Manager.CheckAndAddLogPerApp(hash))
            {
                return null;
            }
            return logger;
        }

        public static NLogger OncePerApp(this NLogger logger, params object[] objects)
        {
            if (logger == null)
            {
                return null;
            }
            // Same hashing as OncePerUser, but the hash is checked against the per-app set kept by
            // the manager.
            int? hash = Util.CountHash(objects);
            if (hash.HasValue)
            {
                return OncePerApp(logger, hash.Value);
            }
            return null;
        }

        public static void WarnOncePerAppOrDebug(this NLogger log, Exception e, bool debug, Func<string> messageCreator, params object[] hashObjects)
        {
            NLogger nlogger = log.OncePerApp(hashObjects);
            // Log Warn once per app
            if (nlogger != null)
            {
                nlogger.Warn(e, messageCreator());
            }
            else if (debug)
            {
                // Log as Debug always
                log.Debug(e, messageCreator());
            }
        }

        public static void ClearApp()
        {
            Manager.ClearAppHashes();
        }

        #endregion
    }
}
