/*
 * Uploads one file to an item endpoint as a multipart form POST and turns the JSON reply into a
 * PostItemResult. PostItemAsync builds the URL, maps the file type to a form value, attaches
 * bearer and application-key headers, and awaits the send. It then checks cancellation, then
 * transport or HTTP failure, and only then parses the body into the private DTO, whose values are
 * copied into the public result.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Modules.TSO;

namespace CyriMex.Runtime.Components
{
    internal static partial class TsoItemApi
    {
        /// <summary>
        /// JsonUtility fills these fields by name, so they must match the response's JSON keys; a
        /// missing key leaves the default, a null itemId or false.
        /// </summary>
        [Serializable]
        private struct PostItemResponseDto
        {
            public string itemId;
            public bool hasInventoryOverflowed;
        }
        
        /// <summary>
        /// アイテム投稿結果用の型。
        /// <br/>
        /// Result type for item posting.
        /// </summary>
        [Serializable]
        public readonly struct PostItemResult
        {
            /// <summary>
            /// Copies the parsed DTO values into an immutable result for callers.
            /// </summary>
            public PostItemResult(
                string itemId, 
                bool hasInventoryOverflowed)
            {
                this.itemId = itemId;
                this.hasInventoryOverflowed = hasInventoryOverflowed;
            }
            public string itemId { get; }
            public bool hasInventoryOverflowed { get; }
        }
        
        [Serializable]
        public partial class PostItemException : Exception
        {
            /// <summary>
            /// Carries UnityWebRequest's error text when the upload fails.
            /// </summary>
            public PostItemException(string message) : base(message)
            {
            }
        }
        
        /// <summary>
        /// アイテムを投稿する（アイテムがインベントリに追加される）。
        /// <br/>
        /// Post an item (the item will be added to inventory).
        /// </summary>
        /// <param name="itemId">itemId</param>
        /// <returns>アイテム投稿結果。</returns>
        internal static async UniTask<PostItemResult> PostItemAsync(TsoEnvironment environment, string accessToken, string itemId, TsoItemFileType itemType, byte[] fileData, string fileName, CancellationToken cancellationToken)
        {
            // Picks the base URL for the given environment; an empty or null itemId posts to the
            // bare item path, otherwise the id is appended as a further path segment.
            var baseUrl = Modules.TSO.Endpoints.TsoEndpoints.GetBaseUrl(environment);
            var url = string.IsNullOrEmpty(itemId)
                ? baseUrl + "/ITEM_POST_PATH"
                : baseUrl + "/ITEM_POST_PATH/" + itemId;

            string itemTypeName;
            // Any enum value without a case throws here, before any request is built or sent.
            switch (itemType)
            {
                case TsoItemFileType.Vci:
                    itemTypeName = "ITEM_TYPE_A";
                    break;
                case TsoItemFileType.Vrm:
                    itemTypeName = "ITEM_TYPE_B";
                    break;
                case TsoItemFileType.Image:
                    itemTypeName = "ITEM_TYPE_C";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(itemType), itemType, null);
            }
            
            using UnityWebRequest request = UnityWebRequest.Post(
                    url, 
                    new List<IMultipartFormSection>
                    {
                        new MultipartFormDataSection("informId", itemTypeName, "CONTENT_TYPE"),
                        new MultipartFormFileSection("FILE", fileData, fileName, null),
                    });

            // Headers must be set before SendWebRequest, so they precede the await.
            request.SetRequestHeader("Authorization", "Bearer " + accessToken);
            request.SetRequestHeader("X-Application-Key", "YOUR_APPLICATION_KEY");

            await request.SendWebRequest();

            // The token is not passed to the send, so cancelling does not stop the upload. It is
            // only checked after the response arrives, and then throws OperationCanceledException
            // even if the post succeeded.
            cancellationToken.ThrowIfCancellationRequested();

            // On a network or HTTP error the body is not parsed; the call throws PostItemException
            // instead.
            if (request.isNetworkError || request.isHttpError)
                throw new PostItemException(
                    request.error);

            var response =
                JsonUtility.FromJson<PostItemResponseDto>(request.downloadHandler.text);

            return new PostItemResult(
                response.itemId,
                response.hasInventoryOverflowed);
        }
    }
}
