/*
 * Starts the app once per process: it configures logging, loads app config, moves a desktop data
 * folder left under an earlier folder name, initialises translations and then runs the
 * bootstrapper. Init must run first, because it alone assigns the static log that the migration,
 * Configure and Quitting write through. The migration rebuilds the earlier path by string
 * replacement of the company/product segment, moves that folder to AppConfig.DataDir, and reports
 * the outcome as a NameChangeStatus. Configure registers shared services and adds three container
 * configurers before handing over to the base class.
 */
using System;
using System.IO;
using PeldaRia;
using PeldaRia.Logging;
using Sydenor.Backend;
using Sydenor.Backend.Settings;
using Caliburn.Micro;
using AiUnity.NLog.Core;
using UnityEngine;
using PeldaRia.Utils;
using Sydenor.Translation;
using Sydenor.Backend.Logging;

namespace Sydenor
{
    public class AppBootstrapper : UnityBootstrapperBase
    {
		private static NLogger log;
		private static bool initialized;

		/// <summary>
		/// Repeat calls return at once. The order below matters: AppConfig must be loaded before
		/// the migration reads DataDir, and log must exist before the migration logs.
		/// </summary>
		public static void Init() {
            if (initialized)
                return;

            initialized = true;

			LoggerConfigurator.Configure();
            AppConfig.Load();

            log = PeldaRia.Logging.SydenorLogger.GetLogger(typeof(AppBootstrapper));

			NameChangeStatus nameStatus = UpdateToSydenor();
			log.Info($"Name update result: {nameStatus}");

			I18nUtils.Init();

			new AppBootstrapper().Initialize();
		}

		private enum NameChangeStatus
		{
			None,
			FirstInstall,
			AlreadyUpdated,
			JustUpdated,
			Error,
		}

		private static NameChangeStatus UpdateToSydenor() {
			if (BuildConfig.IsOsx || BuildConfig.IsWin)
				return UpdateToSydenorDesktop();

			return NameChangeStatus.None;
		}

        /// <summary>
        /// An existing DataDir means the move already happened. For example, if DataDir is
        /// ".../Co/App/data", the candidate is ".../Co/&lt;hard-coded name&gt;/data", and it is
        /// moved into place. A failed move returns Error. A failed delete is only logged and still
        /// returns JustUpdated.
        /// </summary>
        private static NameChangeStatus UpdateToSydenorDesktop()
        {
			if (Directory.Exists(AppConfig.DataDir))
				return NameChangeStatus.AlreadyUpdated;

			string oldAppDataPath = StringUtils.ReplaceDirSeparator(Path.GetFullPath(BuildConfig.ApplicationDataPath).TrimEnd('\\', '/'));
			string oldPartOfPath = Path.Combine(Application.companyName, Application.productName).TrimEnd('\\', '/');
			if (!oldAppDataPath.EndsWith(oldPartOfPath)) {
				log.Error("Too old application directory: " + BuildConfig.ApplicationDataPath);
				return NameChangeStatus.Error;
			}

			string newAppDataDir = StringUtils.ReplaceDirSeparator(Path.GetFullPath(AppConfig.DataDir).TrimEnd('\\', '/'));
            string newPartOfPath = Path.Combine(Application.companyName, "Sydenor AR").TrimEnd('\\', '/');
			// string.Replace swaps every occurrence of the segment, not just the last one.
			string potentialDirToRename = newAppDataDir.Replace(oldPartOfPath, newPartOfPath);

			if (!Directory.Exists(potentialDirToRename)) {
				log.Info("First install, directory not exist: " + potentialDirToRename);
				return NameChangeStatus.FirstInstall;
			}

			try {
				Directory.Move(potentialDirToRename, newAppDataDir);
            } catch (Exception e) {
				log.Error(e, "Unable to move dir " + potentialDirToRename + ": " + e.Message);
				return NameChangeStatus.Error;
            }

			string dirToRemove = oldAppDataPath.Replace(oldPartOfPath, newPartOfPath);
			try {
                Directory.Delete(dirToRemove, true);
			} catch (Exception e) {
				log.Error(e, "Unable to remove dir " + dirToRemove + ": " + e.Message);
			}

			return NameChangeStatus.JustUpdated;
        }

		/// <summary>
		/// Every call and registration here happens before base.Configure.
		/// </summary>
		public override void Configure(SimpleContainer container)
		{
			log.Info("AppBootstrapper.Configure, version: " + Application.version);

			if (BuildConfig.IsLorvavoApp) {
                log.Info("IsLorvavoApp");
			}

			LoggingManager loggingManager = new LoggingManager();
			container.Instance(loggingManager);

			PeldaRia.fastJSONConfigurer.Configure();

			AddConfigurer(new ContainerConfigurer());
			AddConfigurer(new Sydenor.Backend.ContainerConfigurer());
			AddConfigurer(new Sydenor.UI.ContainerConfigurer());

            container.Singleton<IEventAggregator, EventAggregator>();
			
            base.Configure(container);
		}

		public override void Quitting(SimpleContainer container)
		{
            log.Info("AppBootstrapper.Quitting");

            base.Quitting(container);
        }
	}
}
