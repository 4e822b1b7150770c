/*
 * Posts the finish-social request with the client credentials, the service name and subscription
 * version 2, then parses the reply with the same factory as the finish-sign-in request.
 */
using System.Collections.Generic;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Login {
internal class ApiOperationFinishSocial : ApiOperation<FinishSignInData> {
	private string service;
	private string token;

	public ApiOperationFinishSocial (string service, string token) : base(null) {
		this.service = service;
		this.token = token;
	}

	protected override  string Uri        => "/user/signin/finishsocial";
	protected override  HttpMethod HttpMethod => HttpMethod.Post;

	protected override void SetUpParameters (IDictionary<string, string> p) {
		p["client_id"]     = apiManager.Config.ClientId;
		p["client_secret"] = apiManager.Config.ClientSecret;
		p["service"]       = service;
		// The token goes under access_token here, unlike the token key used by the finish-sign-in
		// request.
		p["access_token"]  = token;
		p["subscriptionversion"] = "2";
	}

	protected override FinishSignInData ParseResultObject (IDictionary<string, object> json) => FinishSignInDataFactory.ParseFinishSignIn(json);
}
}
