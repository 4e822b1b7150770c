/*
 * Reuses the user-posting operation to create an account at the sign-in path. The base fills its
 * parameters first, and the client id and secret are then added on top.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Login {
internal class ApiOperationSignIn : ApiOperationPostUser {
	public ApiOperationSignIn(string userName, string email, string password) : base(userName, email, password) { }

	protected override string Uri => "/user/signin/create";

	protected override void SetUpParameters (IDictionary<string, string> p) {
		base.SetUpParameters(p);
		p["client_id"]            = apiManager.Config.ClientId;
		p["client_secret"]        = apiManager.Config.ClientSecret;
	}
}
}
