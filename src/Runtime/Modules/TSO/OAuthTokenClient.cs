/*
 * The client builds the authorize URL from the environment's app id, then posts JSON to the token
 * and revoke endpoints. Both posts go through PostAsync, which sets the headers, turns network and
 * HTTP errors into AuthenticationFailureException, and hands the live request back. The callers
 * dispose it with using once the body is read. A token refresh is a token request with a null
 * code, which selects the refresh_token grant.
 */
using System;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components.Authentication;
using CyriMex.Runtime.Modules.TSO.Endpoints;

namespace CyriMex.Runtime.Modules.TSO
{
	/// <summary>
	/// Sign-in with the service's authorization-code flow: the user reads the code from the
	/// authorize page (out-of-band redirect) and pastes it into the window.
	/// </summary>
	internal static class OAuthTokenClient
	{
		public const string RedirectUri = "urn:ietf:wg:oauth:2.0:oob";

		public static TsoClientSettings GetClientParams(TsoEnvironment environment)
		{
			return new TsoClientSettings(environment, TsoEndpoints.GetAppId(environment), TsoEndpoints.GetAppKey(environment));
		}

		public static string GetAuthorizeUrl(TsoClientSettings clientParams)
		{
			// Both values are percent-escaped, so the colons in the redirect URI become %3A in the
			// query.
			return TsoEndpoints.GetBaseUrl(clientParams.Environment) + "/oauth/authorize?response_type=code&client_id="
				+ Uri.EscapeDataString(clientParams.ClientId) + "&redirect_uri=" + Uri.EscapeDataString(RedirectUri);
		}

		/// <summary>
		/// Exchanges an authorization code, or a refresh token when no code is given, for a new token pair.
		/// </summary>
		public static async UniTask<OAuthToken> RequestTokenAsync(TsoEnvironment environment, TsoClientSettings clientParams, string code, string refreshToken, string codeVerifier, string redirectUri, CancellationToken ct)
		{
			// A non-null code selects the authorization_code grant. Otherwise the refresh token is
			// sent with the refresh_token grant.
			var body = new OAuthTokenRequestDto(code != null ? "authorization_code" : "refresh_token", clientParams.ClientId, clientParams.ClientSecret, redirectUri, code, codeVerifier, refreshToken);
			// A null access token means no Authorization header is sent. The request is disposed
			// when this method leaves.
			using var request = await PostAsync(environment, "/oauth/token", JsonUtility.ToJson(body), null, ct);
			return JsonUtility.FromJson<OAuthTokenDto>(request.downloadHandler.text).ToOAuthToken();
		}

		public static UniTask<OAuthToken> RefreshTokenAsync(TsoEnvironment environment, string refreshToken, CancellationToken ct)
		{
			// A refresh sends no code, code verifier or redirect URI, and takes client settings
			// from the environment.
			return RequestTokenAsync(environment, GetClientParams(environment), null, refreshToken, null, null, ct);
		}

		public static async UniTask RevokeTokenAsync(TsoEnvironment environment, string accessToken, CancellationToken ct)
		{
			// The revoke call sends an empty JSON object with the token as a Bearer header. Its
			// response is not read, only disposed.
			using var request = await PostAsync(environment, "/oauth/revoke", "{}", accessToken, ct);
		}

		private static async UniTask<UnityWebRequest> PostAsync(TsoEnvironment environment, string path, string json, string accessToken, CancellationToken ct)
		{
			var request = new UnityWebRequest(TsoEndpoints.GetBaseUrl(environment) + path, "POST");
			request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
			request.downloadHandler = new DownloadHandlerBuffer();
			request.SetRequestHeader("Content-Type", "application/json");
			if (accessToken != null)
				request.SetRequestHeader("Authorization", "Bearer " + accessToken);
			try
			{
				// UniTask's awaiter throws UnityWebRequestException for a failed request. The
				// catch lets the status check below report it instead.
				await request.SendWebRequest();
			}
			catch (UnityWebRequestException)
			{
				// The status is read below, so a refused request ends in AuthenticationFailureException.
			}
			// Cancellation is checked only after the request has finished; the token is not passed
			// to the send.
			ct.ThrowIfCancellationRequested();
			// A transport failure or an HTTP error status, 400 or above, is treated as a failed
			// sign-in.
			if (request.isNetworkError || request.isHttpError)
			{
				// The error text is copied before Dispose.
				var error = request.error;
				request.Dispose();
				throw new AuthenticationFailureException(error);
			}
			// Ownership passes to the caller, which must dispose the returned request.
			return request;
		}
	}
}
