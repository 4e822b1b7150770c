/*
 * Polls the state of a server-side asynchronous process. ApiOperationGetAsyncState sends the
 * process id to /async/state as the processid parameter and turns the JSON reply into an
 * ApiAsyncStateData. ApiAsyncStateCheck pairs an id with retry timing from ExpRetryCheck. A null
 * Id in the parsed result marks a reply that was empty or belonged to another process. ActivityId
 * is read only after the process reports itself completed.
 */
using Sydenor.Backend.Api;
using Sydenor.Backend.Http;
using Sydenor.Backend.Utils;
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace Sydenor.Backend.Activity.AsyncState
{
    /// <summary>
    /// State of an asynchronous API process (named as the API returns it).
    /// </summary>
    public enum ApiAsyncState
    {
        Pending,
        Finished,
        Failed,
    }

    public class ApiAsyncStateCheck : ExpRetryCheck
    {
        public readonly string Id;
        public ApiAsyncStateCheck(string id, bool failed = false)
            : base(1, 8, failed)
        {
            Id = id;
        }
    }

    public class ApiAsyncStateData
    {
        public string Id;
        public ApiAsyncState State;
        public string StateDetail;
        public int ActivityId;
        public bool Completed;
    }

    public class ApiOperationGetAsyncState : ApiOperation<ApiAsyncStateData>
    {
        private string id;

        public ApiOperationGetAsyncState(string id) : base(null, null) // implicit instances
        {
            // Whitespace-only ids are rejected as well, because the id is both the query value and
            // the value the reply's id is checked against.
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentNullException("id");
            this.id = id;
        }

        //GET /async/state
        protected override string Uri { get { return "/async/state"; } }

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["processid"] = this.id;
        }

        protected override ApiAsyncStateData ParseResultObject(IDictionary<string, object> json)
        {
            var result = new ApiAsyncStateData();
            result.Id = JsonConvertor.GetString(json, "id", null);
            if (string.IsNullOrEmpty(result.Id))
            {
                log.Error("API operation " + this.Uri + " returned no result for " + this.id);
                return result;
            }
            // A reply for a different process is discarded by nulling Id, so callers can treat it
            // the same way as an empty reply.
            if (result.Id != this.id)
            {
                log.Error("API operation " + this.Uri + " returned wrong id: " + result.Id + " for id: " + this.id);
                result.Id = null;
                return result;
            }
            var sState = JsonConvertor.GetString(json, "state", null);
            // An unknown or missing state string is logged, and State keeps its default value,
            // Pending.
            try
            {
                result.State = (ApiAsyncState)Enum.Parse(typeof(ApiAsyncState), sState, true);
            }
            catch (SystemException e)
            {
                log.Error(e, "Parsing ApiAsyncState: " + sState);
            }
            result.StateDetail = JsonConvertor.GetString(json, "stateDetail", null);
            result.Completed = JsonConvertor.GetBool(json, "completed", false);
            if (result.Completed)
            {
                // The workout id comes from the nested result object and falls back to 0 when that
                // object has no workoutid.
                IDictionary<string, object> resultData = json["result"] as IDictionary<string, object>;
                result.ActivityId = JsonConvertor.GetInt(resultData, "workoutid", 0);
            }
            return result;
        }

        private static NLogger log = SydenorLogger.GetLogger();
    }
}
