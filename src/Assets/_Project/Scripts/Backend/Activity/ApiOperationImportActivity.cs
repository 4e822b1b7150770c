/*
 * Posts one activity to "/workout/import" and returns the process id the server gives back, which
 * ActivityManager then polls. The activity becomes a TrainingRecord, which is serialized to XML,
 * gzipped and base64-encoded into the "file" parameter. The "compressed" flag is set, and the
 * local UTC offset is added. The Statistic object is sent as JSON in "statisticdata" when it
 * exists, and the parameter is left out when it is null.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;
using Sydenor.Backend.Activity.OldModel;
using AiUnity.NLog.Core;
using fastJSON;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity
{
    public class ApiOperationImportActivity : ApiOperation<string>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly ActivityData activity;

        public ApiOperationImportActivity(ActivityData activity, TimeSpan timeout) : base(timeout)
        {
            this.activity = activity;
        }

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override string Uri => "/workout/import";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["ftype"] = "native";
            p["compressed"] = "1";
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            // The offset is the one in effect at sending time, truncated to whole hours, so +5:30
            // gives "5" and -3:30 gives "-3".
            var offsetStr = ((int) offset.TotalHours).ToString();
            p["hoursoffset"] = offsetStr;
            var tr = CreateFileParameter();
            p["file"] = tr;
            var stat = CreateActivityStatisticsParameter();
            if (!string.IsNullOrEmpty(stat))
            {
                p["statisticdata"] = stat;
            }
        }

        protected override string ParseResult(object json)
        {
            var res = json as string;
            // A result that is not a non-empty string throws, so the caller receives no empty
            // process id.
            if (string.IsNullOrEmpty(json as string))
            {
                throw new InvalidOperationException("no process id returned");
            }

            return res;
        }

        private string CreateFileParameter()
        {
            var training = TrainingRecord.FromActivity(activity);
            try
            {
                return EncoderUtils.ToBase64GzipString(training.ToXmlStream);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Unable to serialize activity to XML: " + ex.Message);
                // The exception is logged and then rethrown unchanged, so serialization failures
                // are not swallowed here.
                throw;
            }
        }

        private string CreateActivityStatisticsParameter()
        {
            if (activity.Statistic == null)
            {
                log.Error("Activity without Statistic");
                return null;
            }
            return JSON.ToJSON(activity.Statistic);
        }
    }
}
