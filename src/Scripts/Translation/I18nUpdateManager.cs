/*
 * Downloads translation files on a schedule, saves each locale's content to storage as JSON, and
 * then publishes a completion message. RefreshAsync asks a clock-based schedule policy to run
 * UpdateTranslationsAsync only when it is due. UpdateTranslationsAsync sends the translations
 * operation on the service request queue and passes each result to Process, which writes every
 * non-empty locale to a per-language path. An exception is caught and turned into a failure result
 * that reschedules after the same interval.
 */
using Caliburn.Micro;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Utils;
using Sydenor.Translation;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using fastJSON;

namespace Assets.Scripts.Translation
{
    public class I18nUpdateManager : IRefreshable
    {
        /// <summary>
        /// Six hours in seconds: 60 * 60 * 6 = 21600.
        /// </summary>
        private const int RefreshRepeatSeconds = 60 * 60 * 6;

        private readonly IStorageManager storageManager;
        private readonly IEventAggregator messenger;
        private readonly HttpRequestManager requestManager;
        private readonly SchedulePolicyAsync simpleScheduler;

        public I18nUpdateManager(IStorageManager storageManager)
        {
            this.storageManager = storageManager;
            // Both come from the IoC container, so it must be set up before this constructor runs.
            messenger = IoC.Get<IEventAggregator>();
            requestManager = IoC.Get<HttpRequestManager>();
            simpleScheduler =
                SchedulePolicyFactory.ClockSchedulePolicyAsync(RefreshRepeatSeconds, UpdateTranslationsAsync);
        }

        async Task IRefreshable.RefreshAsync()
        {
            await simpleScheduler.RunIfScheduled(CancellationToken.None);
        }

        internal async Task<ScheduledActionResult> UpdateTranslationsAsync(CancellationToken token)
        {
            var operation = new TranslationsGatewayApiOperation(
                token,
                HttpCompletionOption.ResponseContentRead);

            try
            {
                foreach (var translation in await operation.SendAsync(requestManager, QueueId.ServiceRequests))
                {
                    Process(translation, Sydenor.I18n.Instance.DefaultLang);
                }

                messenger.PublishOnCurrentThread(new TranslationsUpdateFinishedMessage());
                return ScheduledActionResultFactory.Successful;
            }
            catch (Exception)
            {
                // No completion message is published on failure, and locales saved before the
                // exception stay saved.
                return ScheduledActionResultFactory.FailedWithCustomSchedule(RefreshRepeatSeconds);
            }
        }

        private void Process(LocalazyTranslationData translationData, string defaultLang)
        {
            var fileName = translationData.FileName;
            foreach (var localeData in translationData.Locales)
            {
                // The default language passes an empty code to BuildRelativeLangPath instead of
                // its ISO code.
                var lang = localeData.TwoLetterCodeIso == defaultLang ? string.Empty : localeData.TwoLetterCodeIso;
                var dir = I18nResourceReader.BuildRelativeLangPath(lang);
                // Locales with null or empty content are skipped, so any file saved earlier for
                // that language stays as it was.
                if (localeData.Content != null && localeData.Content.Count > 0)
                {
                    var jsonPath = System.IO.Path.Combine(dir, fileName);
                    storageManager.SaveString(jsonPath, JSON.ToJSON(localeData.Content));
                }
            }
        }
    }
}
