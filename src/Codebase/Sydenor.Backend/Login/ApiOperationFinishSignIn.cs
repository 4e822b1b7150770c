/*
 * Posts the finish-sign-in request for an external service. It sends the client id and secret, the
 * service name and the token, and always sets subscription version 2. It also sends the verifier,
 * names and device details when a caller has set those public fields before the parameters are
 * built. The shared factory turns the JSON reply into FinishSignInData.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Login {
internal class ApiOperationFinishSignIn : ApiOperation<FinishSignInData> {
	public string Service;
	public string Token;
	public string Verifier;
	public string FirstName;
	public string LastName;
	public string DeviceId;
	public string DeviceName;

	public ApiOperationFinishSignIn(string service, string token) : base(null) {
		Service = service;
		Token = token;
	}

	public ApiOperationFinishSignIn(string service, string token, string verifier) : this(service, token) => Verifier = verifier;

	protected override HttpMethod HttpMethod => HttpMethod.Post;

	protected override string Uri => "/user/signin/finishsignin";

	protected override void SetUpParameters (IDictionary<string, string> p) {
		p["client_id"] = apiManager.Config.ClientId;
		p["client_secret"] = apiManager.Config.ClientSecret;
		p["service"] = Service;
		p["token"] = Token;
		// Optional fields left null are left out of the request rather than sent as empty values.
		if (Verifier != null) {
			p["verifier"] = Verifier;
		}
		if (FirstName != null) {
			p["firstname"] = FirstName;
		}
		if (LastName != null) {
			p["lastname"] = LastName;
		}
		if (DeviceId != null) {
			p["deviceid"] = DeviceId;
		}
		if (DeviceName != null) {
			p["devicename"] = DeviceName;
		}
		p["subscriptionversion"] = "2";
	}

	protected override FinishSignInData ParseResultObject (IDictionary<string, object> json) => FinishSignInDataFactory.ParseFinishSignIn(json);
}
}
