using AiUnity.NLog.Core;
using Caliburn.Micro;
using fastJSON;
using JetBrains.Annotations;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Device;
using Sydenor.UI.Device.TireSize;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.DeviceSet
{
    #region settings

    /// <summary>
    /// Interface for storage of DeviceSets data.
    /// </summary>
    public interface IDeviceSetsDao
    {
        /// <summary>
        ///  Loads data about all Device source sets.
        /// </summary>
        /// <returns>Returns <see cref="DeviceSetData"/>. If there is no stored data return <c>null</c>.</returns>
        DeviceSetData Load();

        /// <summary>
        /// Saves data about all Device sourced sets.
        /// <see cref="DeviceSetData"/>
        /// </summary>
        /// <param name="data"><see cref="DeviceSetData"/></param>
        void Save(DeviceSetData data);
    }

    /// <summary>
    /// Uset for storing device selections local storage.
    /// </summary>
    [UsedImplicitly]
    public class GlobalDeviceSetsDao : BaseDeviceSetsDao
    {
        public GlobalDeviceSetsDao(IStorageManager storage = null) : base(storage)
        {
        }

        protected override string GetBikeKey()
        {
            // The key has no user part, so selections stored through this DAO are shared by
            // everyone using the same local storage.
            return StorageManager.CreateKey("global-bike");
        }
    }

    /// <summary>
    /// Uset for storing device selections for specific remote user.
    /// </summary>
    public class UserDeviceSetsDao : BaseDeviceSetsDao
    {
        private readonly int userId;

        public UserDeviceSetsDao(int userId, IStorageManager storage = null) : base(storage)
        {
            this.userId = userId;
        }

        protected override string GetBikeKey()
        {
            // The key includes userId, so each user's bike selections are stored separately. Two
            // DAOs with the same id read and write the same entry.
            return StorageManager.CreateUserKey(userId, "bike");
        }
    }
    #endregion
}
