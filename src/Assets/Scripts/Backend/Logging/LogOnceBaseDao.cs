/*
 * Saves and loads a set of integer hashes as a JSON int array, under a storage key that each
 * subclass supplies through GetKey, using the storage inherited from BaseDao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Logging
{
    public abstract class LogOnceBaseDao : BaseDao
    {
        protected abstract string GetKey();

        /// <summary>
        /// Returns an empty set when nothing is stored under the key; duplicate values in the
        /// stored array collapse into one entry.
        /// </summary>
        public HashSet<int> Load()
        {
            int[] array = storage.LoadJson<int[]>(GetKey());
            if (array != null)
            {
                return new HashSet<int>(array);
            }
            return new HashSet<int>();
        }

        public void Save(HashSet<int> set)
        {
            if (set == null)
            {
                throw new ArgumentNullException(nameof(set));
            }

            storage.SaveJson(GetKey(), set.ToArray());
        }
    }
}
