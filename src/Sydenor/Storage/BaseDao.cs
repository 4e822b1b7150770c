using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// Base of the data access objects: loads and saves data through the <see cref="IStorageManager"/>.
    /// </summary>
    public abstract class BaseDao
    {
        protected static readonly NLogger log = SydenorLogger.GetLogger();

        protected readonly IStorageManager storage;

        protected BaseDao(IStorageManager storage = null)
        {
            this.storage = storage ?? IoC.Get<IStorageManager>();
        }

        /// <summary>
        /// Removes all data of this DAO from the storage.
        /// </summary>
        public virtual void RemoveAll()
        {
        }

        /// <summary>
        /// Checks that loaded data belongs to the requested id; data stored under a wrong id is moved aside.
        /// </summary>
        protected bool CheckId(BaseData data, int id, string key)
        {
            if (data == null)
            {
                return false;
            }

            if (data.Id != id)
            {
                log.Error($"Load: wrong Id: {data.Id}, expected: {id}, key: {key}");
                storage.MoveError(key);
                return false;
            }

            return true;
        }
    }
}
