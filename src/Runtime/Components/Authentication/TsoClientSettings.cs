/*
 * Immutable value that pairs a TsoEnvironment with a client id and client secret; the constructor
 * stores all three as given and the properties return them unchanged.
 */
using CyriMex.Runtime.Common;

namespace CyriMex.Runtime.Components.Authentication
{
	internal readonly struct TsoClientSettings
	{
		private readonly TsoEnvironment environment;

		private readonly string clientId;

		private readonly string clientSecret;

		public TsoClientSettings(TsoEnvironment environment, string clientId, string clientSecret)
		{
			this.environment = environment;
			this.clientId = clientId;
			this.clientSecret = clientSecret;
		}

		public string ClientSecret => clientSecret;

		public string ClientId => clientId;

		public TsoEnvironment Environment => environment;
	}
}
