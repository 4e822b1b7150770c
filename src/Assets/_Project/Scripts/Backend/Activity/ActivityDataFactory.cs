/*
 * Turns the JSON returned for one workout into an ActivityApiData. The "timeseries" field is
 * base64 text holding zlib-compressed JSON, which is unpacked and parsed into a list of samples.
 * ParseJsonTimeseries turns each sample into an attribute paired with its values, and skips
 * samples it cannot use. The surviving pairs become a dictionary keyed by attribute, stored next
 * to the id, weight and sport id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using fastJSON;
using Sydenor.Backend.Api;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity
{
    public static class ActivityDataFactory
    {
        public static ActivityApiData ParseVirtualPartnerActivity(IDictionary<string, object> json)
        {
            var id = JsonConvertor.GetInt(json, "workoutid");
            var b64TimeSeries = JsonConvertor.GetString(json, "timeseries");

            List<object> obj;
            try
            {
                // Any failure to decode, decompress or parse is rethrown as an ArgumentException
                // that names the workout id, with the original exception attached.
                b64TimeSeries = EncoderUtils.FromBase64ZlibCompressedString(b64TimeSeries);
                // If the payload parses to null, an empty list is used, so the result gets an
                // empty Timeseries instead of a null one.
                obj = (List<object>) JSON.Parse(b64TimeSeries) ?? new List<object>(0);
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Wrong timeseries format for id: {id}", ex);
            }

            // Cast is lazy, so an element that is not a dictionary throws only when ToDictionary
            // enumerates it, outside the try block.
            var samples = obj.Cast<IDictionary<string, object>>();
            var timeseries = samples
                .Select(ParseJsonTimeseries)
                .Where(t => t != null)
                .ToDictionary(t => t.Item1, t => t.Item2);

            var data = new ActivityApiData
            {
                Id = id,
                UserWeight = JsonConvertor.GetFloat(json, "currentweight"),
                Timeseries = timeseries,
                SportId = (ActivitySportId) JsonConvertor.GetInt(json, "sportid"),
            };

            return data;
        }

        private static Tuple<SydenorAttribute, List<double>> ParseJsonTimeseries(IDictionary<string, object> json)
        {
            var meta = (IDictionary<string, object>)json["meta"];
            var attribute = (SydenorAttribute) JsonConvertor.GetInt(meta, "atributeid");
            // An id with no matching enum member is logged and returns null, and the caller's
            // Where filter then drops it.
            if (!Enum.IsDefined(typeof(SydenorAttribute), attribute))
            {
                log.Error($"ParseJsonTimeseries unknown attribute: {attribute}");
                return null;
            }

            var dataObj = (List<object>) json["data"];
            if (dataObj == null)
            {
                log.Error($"ParseJsonTimeseries no data for attribute: {attribute}");
                return null;
            }

            var data = dataObj.Select(x => JsonConvertor.ParseDouble(x));
            // Speed values are divided by 3.6, so 36 becomes 10.
            if (attribute == SydenorAttribute.Speed)
            {
                data = data.Select(x => x / 3.6f);
            }

            // ToList runs the lazy Select chain once, so the conversions happen here.
            var ts = data.ToList();
            return Tuple.Create(attribute, ts);
        }

        private static readonly NLogger log = SydenorLogger.GetLogger();
    }
}
