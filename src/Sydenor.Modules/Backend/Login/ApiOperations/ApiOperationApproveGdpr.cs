/*
 * Sends the user's GDPR decision to the backend as a PUT to "/user/gdpr". The request carries the
 * user id and the approval flag, plus the client IP and user agent when those are set.
 */
using Sydenor.Backend.Api;
using System.Net.Http;
using System.Collections.Generic;

namespace Sydenor.Backend.Login
{
    internal class ApiOperationApproveGdpr : ApiOperation
    {
        public int UserId;
        public bool Approval;

        public string Ip;
        public string UserAgent;

        public ApiOperationApproveGdpr(int userId, bool approval)
            : base(null)
        {
            UserId = userId;
            Approval = approval;
        }

        protected override HttpMethod HttpMethod => HttpMethod.Put;

        protected override string Uri => "/user/gdpr";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["userid"] = JsonConvertor.Format(UserId);
            // The boolean is sent as the string "1" or "0", not through the JSON formatter used
            // for the id.
            p["approval"] = Approval ? "1" : "0";
            // The constructor leaves Ip and UserAgent null, so these two parameters are sent only
            // if a caller assigns them after construction.
            if (Ip != null) p["ip"] = Ip;
            if (UserAgent != null) p["useragent"] = UserAgent;
        }
    }
}
