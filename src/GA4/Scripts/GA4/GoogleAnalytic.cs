/*
 * Sends analytics events as JSON to the configured GA endpoint. Each convenience Log method builds
 * an event with its builder and hands it to LogGaEvent. LogGaEvent adds app_name, serializes the
 * event with the client id, a timestamp and, when UserProperties is set, the user id and tier,
 * then starts a POST without awaiting it. Requests go through the HttpRequestManager's
 * ServiceRequests queue, and send errors are caught inside the send task rather than reaching the
 * caller. UserProperties can be replaced at any time and affects only events serialized
 * afterwards.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Device;
using PeldaRia.Logging;

namespace Sydenor.Backend.Analytics.GoogleAnalytic
{
    [UsedImplicitly]
    public class GoogleAnalytics
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        private HttpRequestManager RequestManager { get; }
        /// <summary>
        /// Built once from GetParameters(false) and reused for every serialization in GaDataToJson.
        /// </summary>
        private fastJSON.JSONParameters SerializerParams { get; }
        
        /// <summary>
        /// Added to every event by LogGaEvent, replacing any parameter of the same name.
        /// </summary>
        private const string DefaultEventAppNameParam = "app_name";
        
        public GoogleAnalytics(GaConfiguration configuration, HttpRequestManager manager) {
            Configuration = configuration;
            RequestManager = manager;
            SerializerParams = PeldaRia.fastJSONConfigurer.GetParameters(false);
        }

        public GaConfiguration Configuration { get; }
        public GaAppType AppType => Configuration.AppType;
        public string ClientId => Configuration.ClientId;
        /// <summary>
        /// When null, requests carry no user id and no user properties; setting it changes every
        /// later event.
        /// </summary>
        public GaUserProperties UserProperties { get; set; }

        public void LogScreen(string screen) {
            LogScreen(new GaScreenEventBuilder().SetScreenName(screen));
        }

        public void LogLogin(GaLoginType type) {
            LogLogin(new GaLoginEventBuilder().SetLoginType(type));
        }
        
        public void LogSignup(GaLoginType type) {
            LogSignup(new GaSignupEventBuilder().SetRegistrationType(type));
        }
        
        public void LogTrainingStart() {
            LogTrainingStart(new GaTrainingStartEventBuilder());
        }
        
        public void LogTrainingFinish() {
            LogTrainingFinish(new GaTrainingFinishedEventBuilder());
        }

        public void LogUserProfileSetUp()
        {
            LogUserProfileSetUp(new GaUserProfileSetupEventBuilder());
        }

        public void LogPanoramaUsed(int routeId, bool allowPanorama, GaPanoramaUsedEventBuilder.GaPanoramaUseMode gaPanoramaUseMode) {
            LogPanoramaUsed(new GaPanoramaUsedEventBuilder().SetRouteID(routeId).SetAllowPanorama(allowPanorama)
                .SetMode(gaPanoramaUseMode));
        }

        /// <summary>
        /// Reads name, interface and manufacturer from the device's DeviceInfo, so the device and
        /// its DeviceInfo must not be null.
        /// </summary>
        public void LogPowerSourceSet(BaseDevice device) {
            LogPowerSourceSet(new GaPowerSourceSetEventBuilder().SetDeviceName(device.DeviceInfo.Name)
                .SetConnectionInterfaceName(device.DeviceInfo.Interface).SetManufacturer(device.DeviceInfo.Manufacturer));
        }

        /// <summary>
        /// Packs memory figures and session data into one low_memory event. The long, int and float
        /// values go in as numbers, not text.
        /// </summary>
        public void LogLowMemory(string deviceModel, string deviceName, string uniqueID,
            long reserved, long allocated, long mono, int count, float time) {
                LogLowMemory(new GaLowMemoryEventBuilder().SetDeviceModel(deviceModel).SetDeviceName(deviceName)
                .SetDeviceUniqueID(uniqueID).SetReserved(reserved).SetAllocated(allocated).SetMono(mono).SetSessionCount(count)
                .SetSessionTime(time));
        }

        /// <summary>
        /// These builder overloads let a caller add parameters before logging. Each one builds the
        /// event and forwards it to LogGaEvent.
        /// </summary>
        public void LogScreen(GaScreenEventBuilder builder) {
            LogGaEvent(builder.Build());
        }
        
        public void LogLogin(GaLoginEventBuilder builder) {
            LogGaEvent(builder.Build());
        }
        
        public void LogSignup(GaSignupEventBuilder builder) {
            LogGaEvent(builder.Build());
        }

        public void LogPowerSourceSet(GaPowerSourceSetEventBuilder builder) {
            LogGaEvent(builder.Build());
        }
        
        public void LogLowMemory(GaLowMemoryEventBuilder builder) {
            LogGaEvent(builder.Build());
        }

        public void LogTrainingStart(GaTrainingStartEventBuilder builder) {
            LogGaEvent(builder.Build());
        }

        public void LogTrainingFinish(GaTrainingFinishedEventBuilder builder) {
            LogGaEvent(builder.Build());
        }

        public void LogUserProfileSetUp(GaUserProfileSetupEventBuilder builder) {
            LogGaEvent(builder.Build());
        }
        
        public void LogPanoramaUsed(GaPanoramaUsedEventBuilder builder) {
            LogGaEvent(builder.Build());
        }

        /// <summary>
        /// This mutates the passed event by setting app_name on it. The returned send task is not
        /// awaited, so the call returns at once and its true/false result is dropped.
        /// </summary>
        public void LogGaEvent(GaEvent gaEvent) {
            gaEvent.SetEventParam(DefaultEventAppNameParam, AppType.GaAppTypeString());
            var json = GaDataToJson(gaEvent);
            SendGaAsync(json);
        }

        internal string GaDataToJson(GaEvent gaEvent) {
            var data = new GaRequestJson {
                    client_id = ClientId,
                    timestamp_micros = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000
            };
            data.events.Add(new GaRequestJsonEvent {
                name = gaEvent.Name,
                @params = gaEvent.Parameters
            });
            // user_id and user_sydenor_id both carry the numeric id as text. user_type is the
            // tier's lower-cased name: free, trial or premium.
            if (UserProperties != null) {
                data.user_id = UserProperties.UserId.ToString();
                data.user_properties = new Dictionary<string, GaUserPropertyJsonItem> {
                    { "user_sydenor_id", new GaUserPropertyJsonItem {value = UserProperties.UserId.ToString()} },
                    { "user_type", new GaUserPropertyJsonItem {value = UserProperties.SubscriptionType.ToString().ToLower()} },
                };
            }
            var output = fastJSON.JSON.ToJSON(data, SerializerParams);
            // ForceNiceJson reads AppConfig.StorageNiceJson; beautifying only reformats the same
            // JSON.
            if (Configuration.ForceNiceJson) {
                output = fastJSON.JSON.Beautify(output);
            }
            return output;
        }
        
        private async System.Threading.Tasks.Task<bool> SendGaAsync(string jsonBody) {
            var request = new HttpRequestMessage(HttpMethod.Post, Configuration.GaUri) {
                Content = new StringContent(jsonBody, Encoding.UTF8, "application/json")
            };
            // Each request gets a 15-second timeout and an Accept header for JSON.
            request.SetTimeout(System.TimeSpan.FromSeconds(15));
            request.AddRequestMessageHeaderAcceptJson();
            // With ResponseContentRead the body is read as part of the operation; no cancellation
            // token is supplied.
            var operation = new HttpRequestOperation(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None);
            try {
                // The response is disposed once its status has been read. Its body is read only
                // when debug logging is enabled.
                using (var response = await RequestManager.AddOperation(operation, QueueId.ServiceRequests)) {
                    if (log.IsDebugEnabled) {
                        var content = await response.Content.ReadAsStringAsync();
                        log.Debug($"Ga Response {response.StatusCode}, {content}");
                    }
                    return response.IsSuccessStatusCode;
                }
            }
            catch (System.Exception e) {
                // Any exception, from queuing, timeout or reading the body, makes the method
                // return false. The message is logged at Info level, but only when Debug is
                // enabled.
                if (log.IsDebugEnabled) {
                    log.Info($"Network disconnected for: {Configuration.GaUri} error: {e.Message}");
                }
                return false;
            }
        }

        /// <summary>
        /// Shape of the request body; user_id and user_properties stay null when UserProperties is
        /// not set.
        /// </summary>
        private class GaRequestJson {
            public string client_id;
            public string user_id;
            public long timestamp_micros;
            public Dictionary<string, GaUserPropertyJsonItem> user_properties;
            public List<GaRequestJsonEvent> events = new List<GaRequestJsonEvent>();
        }
        
        private class GaRequestJsonEvent {
            public string name;
            public Dictionary<string, object> @params = new Dictionary<string, object>();
        }

        /// <summary>
        /// Wraps each user property in an object with a single value field.
        /// </summary>
        private class GaUserPropertyJsonItem {
            public string value;
        }
    }
}
