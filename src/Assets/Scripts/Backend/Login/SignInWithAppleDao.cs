/*
 * Stores SignInWithAppleInfo records as JSON, one per Apple user id, under keys built from
 * "appleusers" and that id. Load rejects a record whose stored UserId differs from the requested
 * id: it logs an error, moves the entry aside with MoveError and returns null. GetAll and
 * RemoveAll go through Load, so they only see records that pass this check.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Login
{
    public class SignInWithAppleDao : BaseDao
    {
        public SignInWithAppleInfo Load(String userId)
        {
            string key = GetInfoKey(userId);
            SignInWithAppleInfo info = storage.LoadJson<SignInWithAppleInfo>(key);
            if (info == null)
            {
                return null;
            }
            if (info.UserId != userId)
            {
                log.Error("Load: wrong apple user info.");
                storage.MoveError(key);
                return null;
            }
            return info;
        }

        public void Save(SignInWithAppleInfo info)
        {
            string key = GetInfoKey(info.UserId);
            storage.SaveJson(key, info);
        }

        public void Delete(string userId)
        {
            string key = GetInfoKey(userId);
            storage.Delete(key);
        }

        public List<SignInWithAppleInfo> GetAll()
        {
            string rootKey = Storage.StorageManager.CreateKey("appleusers");
            var result = new List<SignInWithAppleInfo>();
            // Each subkey is treated as an Apple user id; entries that Load rejects or cannot read
            // are skipped.
            foreach (string id in storage.GetSubKeys(rootKey, true))
            {
                SignInWithAppleInfo info = Load(id);
                if (info != null)
                {
                    result.Add(info);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes only the records GetAll returns; mismatched entries have already been moved
        /// aside by Load during GetAll.
        /// </summary>
        public override void RemoveAll()
        {
            foreach (SignInWithAppleInfo i in GetAll())
            {
                storage.Delete(GetInfoKey(i.UserId));
            }
        }

        private string GetInfoKey(string userId)
        {
            return Storage.StorageManager.CreateKey("appleusers", userId);
        }

        private static readonly NLogger log = SydenorLogger.GetLogger();
    }
}
