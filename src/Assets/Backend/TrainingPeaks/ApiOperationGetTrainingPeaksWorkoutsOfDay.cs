/*
 * Requests the TrainingPeaks workout list for one user, sending the user id and whether
 * unsupported workouts should be included. The reply array becomes a read-only list through the
 * shared TrainingPeaks factory. One server error code is turned into a dedicated not-authorized
 * exception so callers can tell it apart; every other error keeps the base mapping.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Event;

namespace Sydenor.Backend.TrainingPeaks
{
    public class ApiOperationGetTrainingPeaksWorkoutsOfDay : ApiOperation<IReadOnlyList<TrainingPeaksData>>
    {
        private const int ApiNotAuthorizedErrorCode = 5010;

        private readonly int userId;

        private readonly bool includeUnsupported;

        public ApiOperationGetTrainingPeaksWorkoutsOfDay(int userId, bool includeUnsupported = false)
        {
            this.userId = userId;
            this.includeUnsupported = includeUnsupported;
        }

        protected override string Uri => "/user/interval/tpwodlist";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["userid"] = userId.ToString();
            // Converted by the shared event-filter helper so the flag uses the same text form as
            // other API booleans.
            p["include_unsupported"] = ApiEventFilter.BoolToApiStr(includeUnsupported);
        }

        protected override IReadOnlyList<TrainingPeaksData> ParseResultArray(IList<object> json)
        {
            return TrainingPeaksDataFactory.ParseTrainingPeakDataList(json);
        }

        protected override ApiErrorException GetSpecificException(ApiError error)
        {
            // Throws instead of returning, so this exception leaves the operation directly.
            if (error.Code == ApiNotAuthorizedErrorCode)
                throw new ApiNotAuthorizedException(error.Message);
            return base.GetSpecificException(error);
        }
    }
}
