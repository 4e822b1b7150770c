/*
 * Checks a remote version file for a newer release, downloads the installer on request and
 * launches it. CheckForUpdate downloads the info file to the data directory, parses version, URL
 * and a localized description, and publishes UpdateAvailableMessage on the UI thread when the
 * server version is newer than the running app. Update or DownloadInstaller then fetches the
 * installer with retries, tracking progress in InstallerDownloadStatus, and StartInstaller runs it
 * and quits. VersionComparer orders dotted version strings part by part.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;
using PeldaRia.Scripts.Utils;
using UnityEngine;

namespace Sydenor.Backend.Updater
{
    [UsedImplicitly]
    public class Updater
    {
        public VersionFileInfo UpdateInfo { get; private set; }
        public bool IsUpdateInfoDownloaded => UpdateInfo != null;
        public bool IsNewVersionAvailable { get; private set; }
        /// <summary>
        /// Both sizes read 0 when no download is running, since the downloader reference is cleared
        /// when a download ends.
        /// </summary>
        public long InstallerFullFileSize => installerDownloader?.ContentLength ?? 0;
        public long InstallerDownloadedSize => installerDownloader?.DownloadedBytes ?? 0;
        public InstallerFileDownloadStatus InstallerDownloadStatus { get; private set; }
        /// <summary>
        /// Keeps CheckForUpdate from overlapping; it is cleared after the inner check completes or
        /// throws.
        /// </summary>
        public bool CheckInProgress { get; private set; }

        private readonly IEventAggregator messenger;
        private byte[] _fileContent;
        private DownloaderToFile installerDownloader;
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public Updater()
        {
            messenger = IoC.Get<IEventAggregator>();
        }

        private MemoryStream CreateMemoryStream()
        {
            _fileContent = new byte[102400];
            return new MemoryStream(_fileContent);
        }

        /// <summary>
        /// async void, so callers cannot await it; they read UpdateInfo and IsNewVersionAvailable
        /// or listen for the published message.
        /// </summary>
        public async void CheckForUpdate()
        {
            if (CheckInProgress)
                return;
            CheckInProgress = true;
            try
            {
                await CheckForUpdateInner();
            }
            catch (Exception e)
            {
                log.Error("CheckForUpdate failed.", e);
            }

            CheckInProgress = false;
        }

        private string GetInstallerFileLocalPath()
        {
            return Path.Combine(AppConfig.DataDir, AppConfig.UpdaterInstallerFileName);
        }

        private string GetInstallerInfoFileLocalPath()
        {
            return Path.Combine(AppConfig.DataDir, $"SydenorInstallerVersion.txt");
        }

        public void StartInstaller()
        {
            // Does nothing until the installer has downloaded; the installer process starts before
            // the app quits.
            if (InstallerDownloadStatus == InstallerFileDownloadStatus.Downloaded)
            {
                System.Diagnostics.Process.Start(GetInstallerFileLocalPath());
                ApplicationUtils.Quit();
            }
        }

        public void Update()
        {
            // DownloadInstaller is not awaited and sets DownloadInProgress before its first await,
            // so a call that starts a download does not launch it; a later call after the download
            // finishes does.
            if (InstallerDownloadStatus == InstallerFileDownloadStatus.None ||
                InstallerDownloadStatus == InstallerFileDownloadStatus.Failed)
            {
                DownloadInstaller();
            }

            if (InstallerDownloadStatus == InstallerFileDownloadStatus.Downloaded)
            {
                StartInstaller();
            }
        }

        public async void DownloadInstaller()
        {
            // A running or finished download is not restarted; None and Failed go on to a new
            // attempt.
            if (InstallerDownloadStatus == InstallerFileDownloadStatus.Downloaded ||
                InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress)
            {
                return;
            }

            InstallerDownloadStatus = InstallerFileDownloadStatus.DownloadInProgress;

            // UpdateInfo must come from an earlier CheckForUpdate, or reading its Url throws.
            installerDownloader = new DownloaderToFile(UpdateInfo.Url, GetInstallerFileLocalPath())
            {
                RetryPolicy = new DownloaderRetryPolicy(5, DownloaderRetryPolicy.ExpDelayGenerator),
                RequestTimeout = TimeSpan.FromSeconds(15)
            };
            DownloaderResult result = await installerDownloader.DownloadAsync();
            // Cleared before the status changes, so the size properties fall back to 0 once the
            // download ends.
            installerDownloader = null;
            // NotModified counts as success, so the file already at the local path is used as the
            // installer.
            if (result.Status == DownloaderResultStatus.Downloaded || result.Status == DownloaderResultStatus.NotModified)
            {
                InstallerDownloadStatus = InstallerFileDownloadStatus.Downloaded;
            }
            else
            {
                InstallerDownloadStatus = InstallerFileDownloadStatus.Failed;
            }
        }

        private async Task CheckForUpdateInner()
        {
            var downloader = new DownloaderToFile(AppConfig.UpdaterUrl, GetInstallerInfoFileLocalPath());
            var result = await downloader.DownloadAsync();
            // Unlike the installer download, NotModified here ends the check as a failure.
            if (result.Status != DownloaderResultStatus.Downloaded)
            {
                log.Warn("Update file info download failed");
                return;
            }

            UpdateInfo = ParseVersionFile(GetInstallerInfoFileLocalPath());
            // UpdateInfo keeps even an incomplete result, so IsUpdateInfoDownloaded is true here
            // while IsNewVersionAvailable is left unchanged.
            if (UpdateInfo == null || !UpdateInfo.IsComplete)
            {
                log.Error("Server version file incomplete.");
                return;
            }

            string currentVersion = Application.version;
            // An equal or older server version means no update; server "1.6" against app "1.6.0"
            // is lower by part count, so no update.
            if (VersionComparer.Compare(UpdateInfo.Version, currentVersion) <= 0)
            {
                IsNewVersionAvailable = false;
                log.Info("App is up to date version:" + UpdateInfo.Version);
                return;
            }

            IsNewVersionAvailable = true;
            // Queued onto the UI thread, so subscribers may run after this method has returned.
            messenger.BeginPublishOnUIThread(new UpdateAvailableMessage(UpdateInfo));
        }

        /// <summary>
        /// Header lines are "key: value" pairs read until a description key; keys ignore case, and
        /// unknown keys and lines with no usable colon are skipped. After that key one line is
        /// dropped, the default description runs to the first line starting with "#", and if a
        /// later "#" plus current language heading exists, the text under it replaces the default.
        /// </summary>
        private VersionFileInfo ParseVersionFile([NotNull] string file)
        {
            VersionFileInfo versionFileInfo = new VersionFileInfo();
            using (StreamReader reader = File.OpenText(file))
            {
                string line = null;
                bool descriptionFound = false;
                while (!descriptionFound && (line = reader.ReadLine()) != null)
                {
                    ParseLine(line, out string key, out string value);
                    if (string.IsNullOrEmpty(key))
                        continue;
                    switch (key.ToLowerInvariant())
                    {
                        case "version":
                            versionFileInfo.Version = value;
                            break;
                        case "url":
                            versionFileInfo.Url = value;
                            break;
                        case "description":
                            descriptionFound = true;
                            break;
                    }
                }

                if (!descriptionFound)
                    return versionFileInfo; // return with no description...

                // The line after the description key is dropped whatever it contains.
                reader.ReadLine(); // skip the starting whitespace line
                versionFileInfo.Description = ReadDescription(reader, ref line);

                // The search begins at the "#" line that ended the default text, so that heading
                // itself can be the match.
                string categoryStart = "#" + I18n.Instance.Lang;
                while (line != null && !line.StartsWith(categoryStart))
                {
                    line = reader.ReadLine();
                }

                if (line != null)
                {
                    versionFileInfo.Description = ReadDescription(reader, ref line);
                }

                return versionFileInfo;
            }
        }

        private static void ParseLine([NotNull] string line, out string key, out string value)
        {
            key = null;
            value = null;
            // Splits at the first colon so values keep their own colons, e.g. "url: a:b" gives
            // value "a:b"; a colon at index 0 or none leaves key null, and the caller skips the
            // line.
            int delimiter = line.IndexOf(":");
            if (delimiter <= 0)
                return;

            key = line.Substring(0, delimiter).Trim();
            value = line.Substring(delimiter + 1).Trim();
        }

        private static string ReadDescription(StreamReader reader, ref string line)
        {
            string description = "";
            // Stops at end of file or at a line starting with "#", leaving that line in line for
            // the caller's heading search; each kept line gets a trailing newline.
            while ((line = reader.ReadLine()) != null && !line.StartsWith("#"))
            {
                description += line + Environment.NewLine;
            }

            return description;
        }
    }

    /// <summary>
    /// Wraps one version string so it can be ordered against another; Compare builds two of these
    /// for a single comparison.
    /// </summary>
    public class VersionComparer : IComparable<VersionComparer>, IEquatable<VersionComparer>
    {
        private string Version { get; }

        private VersionComparer(string version)
        {
            // A null version throws here, so Compare with a null argument throws too.
            Version = version ?? throw new ArgumentNullException(nameof(version), "Version can not be null");
        }

        public static int Compare(string version1, string version2, bool forceAllParts = true)
        {
            return new VersionComparer(version1).CompareTo(new VersionComparer(version2), forceAllParts);
        }

        private static string NullToEmpty(string s)
        {
            return string.IsNullOrEmpty(s) ? "" : s;
        }

        public int CompareTo(VersionComparer other)
        {
            return CompareTo(other, true);
        }

        private int CompareTo(VersionComparer other, bool forceAllParts)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other), "Other version can not be null");
            // Identical strings are equal before any splitting.
            if (Equals(other))
                return 0;

            string[] thisVersionParts = NullToEmpty(Version).Split('.');
            string[] otherVersionParts = NullToEmpty(other.Version).Split('.');
            // Only the shared leading parts are compared; after that, with forceAllParts, the
            // longer version is greater, so "1.2.0" beats "1.2", while with it off the two are
            // equal.
            int minimalLengthOfParts = Math.Min(thisVersionParts.Length, otherVersionParts.Length);

            for (int i = 0; i < minimalLengthOfParts; i++)
            {
                var valueOfPartComparing = ComparePart(thisVersionParts[i], otherVersionParts[i]);
                if (valueOfPartComparing != 0)
                    return valueOfPartComparing;
            }

            return forceAllParts ? thisVersionParts.Length.CompareTo(otherVersionParts.Length) : 0;
        }

        public bool Equals(VersionComparer other)
        {
            if (other == null)
                return false;
            return ReferenceEquals(this, other) || Version == other.Version;
        }

        private static int ComparePart(string thisPart, string otherPart)
        {
            // Numeric when both parts parse as int, so "9" is below "10"; otherwise ordinal, so
            // "9b" is above "10b".
            return int.TryParse(thisPart, out var thisInt)
                   && int.TryParse(otherPart, out var otherInt)
                ? thisInt.CompareTo(otherInt)
                : string.Compare(thisPart, otherPart, StringComparison.Ordinal);
        }
    }

    public class VersionFileInfo
    {
        public string Version { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Only Version and Url count; Description stays null when the file has no description
        /// section.
        /// </summary>
        public bool IsComplete => !string.IsNullOrEmpty(Version) && !string.IsNullOrEmpty(Url);
    }
}
