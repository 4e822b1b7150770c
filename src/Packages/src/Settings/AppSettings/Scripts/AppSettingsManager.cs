/*
 * Edits the application settings in load, change, save order. Every save loads a fresh copy from
 * the DAO, passes it to the caller's function and persists it. An AppSettingsChangedMessage is
 * published on the UI thread only when the change is kept.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Settings
{
    [UsedImplicitly]
    public class AppSettingsManager : IDataEditable<AppSettingsData>
    {
        private readonly IEventAggregator messenger;
        private readonly AppSettingsDao dao;

        public AppSettingsManager()
        {
            messenger = IoC.Get<IEventAggregator>();
            dao = new AppSettingsDao();
        }

        /// <summary>
        /// Writes the given settings, or new defaults, only when nothing is stored yet. Existing
        /// settings are never overwritten here. A stored object is needed for later Save calls to
        /// receive one.
        /// </summary>
        public void Init(AppSettingsData initialSettings = null)
        {
            if (Load() == null)
            {
                dao.Save(initialSettings ?? new AppSettingsData());
            }

        }

        public void Save(Action<AppSettingsData> dataActions)
        {
            SaveIf(s =>
            {
                dataActions(s);
                return true;
            });
        }

        public void SaveIf(Func<AppSettingsData, bool> dataActionsFunc)
        {
            AppSettingsData settings = Load();
            // When the function returns false, nothing is saved or published, but any changes it
            // made to the loaded copy are simply dropped.
            if (dataActionsFunc(settings))
            {
                dao.Save(settings);

                messenger.PublishOnUIThread(new AppSettingsChangedMessage(settings));
            }
        }

        public AppSettingsData Load()
        {
            return dao.Load();
        }
    }
}
