/*
 * Immutable token value holding the token type, an absolute expiry time, and the access and
 * refresh token strings, all set once by the constructor and exposed through read-only properties.
 */
using System;

namespace CyriMex.Runtime.Modules.TSO
{
	public readonly struct OAuthToken
	{
		private readonly string tokenType;

		/// <summary>
		/// An absolute point in time, not a lifetime; OAuthTokenDto.ToOAuthToken fills it in UTC.
		/// </summary>
		private readonly DateTime expiresAt;

		private readonly string accessToken;

		private readonly string refreshToken;

		public OAuthToken(string tokenType, DateTime expiresAt, string accessToken, string refreshToken)
		{
			this.tokenType = tokenType;
			this.expiresAt = expiresAt;
			this.accessToken = accessToken;
			this.refreshToken = refreshToken;
		}

		public string TokenType => tokenType;

		public DateTime ExpiresAt => expiresAt;

		public string AccessToken => accessToken;

		public string RefreshToken => refreshToken;
	}
}
