/*
 * Turns optional event-list criteria into the string parameter map that ApiOperationGetEventsList
 * copies into its request. Limit is fixed at construction and always sent. Each nullable criterion
 * is sent only when it has a value, with booleans encoded as "1" or "0".
 */
using System.Collections.Generic;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Event {
    public class ApiEventFilter {
        
        public ApiEventFilter(int limit) {
            Limit = limit;
        }
        
        public int Limit { get; }

        public ApiEventStatus? Status { get; set; }

        public bool? SuitableForRunning { get; set; }

        public bool? SuitableForCycling { get; set; }

        public bool? UserInvolved { get; set; }

        public bool? Finished { get; set; }
        
        /// <summary>
        /// Builds a new dictionary on each call. Example: Limit 20 and Finished false, with nothing
        /// else set, gives {"limit": "20", "finished": "0"}. A Status value outside the defined
        /// enum members is dropped rather than sent.
        /// </summary>
        public Dictionary<string, string> ToParamDict() {
            var dict = new Dictionary<string, string> {
                {"limit", Limit.ToString()}
            };
            if (Status != null) {
                if (EnumUtils<ApiEventStatus>.IsDefined(Status.Value)) {
                    dict["status"] = ToApiRaceStatus(Status.Value);
                }
            }
            if (SuitableForCycling.HasValue) {
                dict["suitableforcycling"] = BoolToApiStr(SuitableForCycling.Value);
            }
            if (SuitableForRunning.HasValue) {
                dict["suitableforrunning"] = BoolToApiStr(SuitableForRunning.Value);
            }
            if (UserInvolved.HasValue) {
                dict["userinvolved"] = BoolToApiStr(UserInvolved.Value);
            }
            if (Finished.HasValue) {
                dict["finished"] = BoolToApiStr(Finished.Value);
            }
            return dict;
        }

        /// <summary>
        /// Returns null for any value not listed in the switch.
        /// </summary>
        public static string ToApiRaceStatus(ApiEventStatus status) {
            switch (status) {
                case ApiEventStatus.Active: return "active";
                case ApiEventStatus.Entering: return "entering";
                case ApiEventStatus.Finished: return "finished";
                case ApiEventStatus.Running: return "running";
                case ApiEventStatus.Planned: return "planned";
                default: return null;
            }
        }

        public static string BoolToApiStr(bool value) {
            return value ? "1" : "0";
        }

    }
}
