/*
 * Checks whether a username is free and reads the reply as a boolean.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Login {
public class ApiOperationUsernameAvailability : ApiOperation<bool> {
	public string Username;

	protected override string Uri => "user/nickavailable";

	public ApiOperationUsernameAvailability(string username) : base(null) {
		Username = username;
	}

	protected override void SetUpParameters (IDictionary<string, string> p) {
		p["username"] = Username;
	}

	protected override bool ParseResult (object obj) {
		// A reply that does not parse as a boolean, such as "yes", yields false.
		bool.TryParse(obj.ToString(), out bool res);
		return res;
	}
}
}
