/*
 * Holds the outcome of finishing a sign-in: the tokens, the new-account flag and the profile.
 */
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Login {
public class FinishSignInData {
	public OAuth2Token Token;
	public bool        NewAccount;
	public UserData    UserData;
}
}
