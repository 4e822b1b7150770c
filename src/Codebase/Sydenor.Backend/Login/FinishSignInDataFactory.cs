/*
 * Builds FinishSignInData from a finish-sign-in reply. The tokens come from the accesstoken object
 * and the newaccount flag from the top level. The user comes from the userprofile object through
 * UserDataFactory.
 */
using System.Collections.Generic;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Login {
public static class FinishSignInDataFactory {
	public static FinishSignInData ParseFinishSignIn (IDictionary<string, object> json) {
		var finishSignInData = new FinishSignInData();
		var tokenJson        = JsonConvertor.GetJsonObject(json, "accesstoken");
		// Only the access and refresh tokens are read, so other OAuth2Token members keep their
		// defaults.
		finishSignInData.Token = new OAuth2Token {
			AccessToken  = JsonConvertor.GetString(tokenJson, "access_token"),
			RefreshToken = JsonConvertor.GetString(tokenJson, "refresh_token"),
		};
		finishSignInData.NewAccount = JsonConvertor.GetBool(json, "newaccount");

		var userProfileJson   = JsonConvertor.GetJsonObject(json, "userprofile");
		finishSignInData.UserData = UserDataFactory.ParseUser(userProfileJson);
		return finishSignInData;
	}
}
}
