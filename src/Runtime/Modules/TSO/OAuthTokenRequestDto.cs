/*
 * Serializable token-request body whose snake_case field names mirror the OAuth request
 * parameters; the constructor copies each argument into its field unchanged, so any field a given
 * grant type does not use keeps whatever the caller passed, such as null.
 */
using System;

namespace CyriMex.Runtime.Modules.TSO
{
	[Serializable]
	internal struct OAuthTokenRequestDto
	{
		public string grant_type;

		public string client_id;

		public string client_secret;

		public string redirect_uri;

		public string code;

		public string code_verifier;

		public string refresh_token;

		public OAuthTokenRequestDto(string grantType, string clientId, string clientSecret, string redirectUri, string code, string codeVerifier, string refreshToken)
		{
			grant_type = grantType;
			client_id = clientId;
			client_secret = clientSecret;
			redirect_uri = redirectUri;
			this.code = code;
			code_verifier = codeVerifier;
			refresh_token = refreshToken;
		}
	}
}
