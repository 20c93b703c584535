/*
 * Fetches an image from a URL as a Texture2D by awaiting a Unity texture web request through
 * UniTask, then reads the decoded texture; the using block disposes the request on every exit
 * path.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace CyriMex.Runtime.Modules.TSO.Utilities
{
	internal static class TextureDownloader
	{
		public static async UniTask<Texture2D> DownloadAsync(string url, CancellationToken cancellationToken)
		{
			using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
			{
				await request.SendWebRequest();
				// Network and HTTP errors surface as UnityWebRequestException rather than a
				// texture.
				if (request.isNetworkError || request.isHttpError)
				{
					throw new UnityWebRequestException(request);
				}
				// The token is checked only after the request completes, since it is not passed to
				// the await.
				cancellationToken.ThrowIfCancellationRequested();
				return DownloadHandlerTexture.GetContent(request);
			}
		}
	}
}
