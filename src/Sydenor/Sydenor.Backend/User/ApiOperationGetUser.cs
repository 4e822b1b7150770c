/*
 * Fetches the user profile from /user/profile, sending the device id, the device name and
 * subscription version 2 as parameters. It turns the returned JSON object into UserData through
 * UserDataFactory. The device values come either from the platform services or from the caller.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Api;
using Sydenor.Backend.Platform;

namespace Sydenor.Backend.User
{
    internal class ApiOperationGetUser : ApiOperation<UserData>
    {
        private readonly string deviceId;
        private readonly string deviceName;

        public ApiOperationGetUser([CanBeNull] ApiManager api = null) : base(api)
        {
            // Resolves PlatformMethods from the IoC container, so that type must be registered
            // before this constructor runs.
            var platform = IoC.Get<PlatformMethods>();
            deviceId = platform.DeviceId();
            deviceName = PlatformMethods.MachineName();
        }
        
        public ApiOperationGetUser(string deviceId, string deviceName, [CanBeNull] ApiManager api = null) : base(api)
        {
            this.deviceId = deviceId;
            this.deviceName = deviceName;
        }
        
        protected override string Uri => "/user/profile";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["deviceid"] = deviceId;
            p["devicename"] = deviceName;
            p["subscriptionversion"] = "2";
        }

        protected override UserData ParseResultObject(IDictionary<string, object> json)
        {
            return UserDataFactory.ParseUser(json);
        }
    }
}
