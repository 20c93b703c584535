/*
 * Serializable token response whose snake_case fields mirror the wire names; ToOAuthToken converts
 * it to an OAuthToken.
 */
using System;

namespace CyriMex.Runtime.Modules.TSO
{
	[Serializable]
	public struct OAuthTokenDto
	{
		public string token_type;

		public long expires_in;

		public string access_token;

		public string refresh_token;

		public OAuthToken ToOAuthToken()
		{
			DateTime utcNow = DateTime.UtcNow;
			// Expiry counts from when this method runs, e.g. expires_in 3600 at 12:00 UTC gives
			// 13:00 UTC.
			DateTime expiresAt = utcNow.AddSeconds(expires_in);
			return new OAuthToken(token_type, expiresAt, access_token, refresh_token);
		}
	}
}
