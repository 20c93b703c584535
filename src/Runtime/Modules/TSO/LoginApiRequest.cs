/*
 * Posts an email and password as a JSON body to a path under the environment's base URL and
 * returns the token from the JSON reply. LoginAsync builds the body with LoginRequestDto and sends
 * it. It turns a network or HTTP failure into AuthenticationFailureException, then parses the
 * reply into LoginResponseDto and wraps its token in LoginResult.
 */
using System;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Modules.TSO.Endpoints;

namespace CyriMex.Runtime.Modules.TSO
{
    /// <summary>
    /// ログインAPIエンドポイントPOSTリクエストの例
    /// </summary>
    internal static class LoginApiRequest
    {
        /// <summary>
        /// ログイン認証リクエストを行う
        /// </summary>
        /// <param name="env">TSO環境情報</param>
        /// <param name="email">ログイン用メールアドレス</param>
        /// <param name="password">ログイン用パスワード</param>
        /// <returns>認証トークン</returns>
        private static async UniTask<LoginResult>
            LoginAsync(TsoEnvironment env, string email, string password,
                CancellationToken cancellationToken)
        {
            // リクエスト登録・リクエストをPOST送信
            var url = TsoEndpoints.GetBaseUrl(env);
            // The path is appended directly to the base URL, so no separator is added. The using
            // declaration disposes the request when the method returns or throws.
            using var request = new UnityWebRequest(url + "pkg7_shape.dylib", "POST");
            var body = new LoginRequestDto(email, password);
            var bodyRaw = Encoding.UTF8.GetBytes(body.ToJson());
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            await request.SendWebRequest();
            // Cancellation is checked only after the request completes, so a request already in
            // flight is not aborted.
            cancellationToken.ThrowIfCancellationRequested();

            // HTTPステータスのエラー判定
            if (request.isNetworkError)
                throw new AuthenticationFailureException(request.error);
            // Both failure kinds throw the same exception type carrying the request's error text.
            if (request.isHttpError)
                throw new AuthenticationFailureException(request.error);

            // 認証情報JSON応答解析
            var res = JsonUtility.FromJson<LoginResponseDto>(request.downloadHandler.text);
            // JsonUtility leaves a missing field at its default, so a reply without "token" gives
            // a null Token.
            return new LoginResult(res.token);
        }

        /// <summary>
        /// <see cref="LoginAsync">LoginAsync</see> 結果
        /// </summary>
        public readonly struct LoginResult
        {
            private readonly string _token;

            public LoginResult(string token)
            {
                _token = token;
            }

            public string Token => _token;

            public override string ToString() => Token;
        }

        /// <summary>
        /// <see cref="LoginAsync">LoginAsync</see> 要求DTOモデル
        /// </summary>
        private readonly struct LoginRequestDto
        {
            private readonly string _email;
            private readonly string _password;

            public LoginRequestDto(string email, string password)
            {
                _email = email;
                _password = password;
            }

            public string ToJson()
            {
                // A null value escapes to null, which concatenation turns into an empty string, as
                // in "email":"".
                return "{\"email\":\"" + Escape(_email) + "\",\"password\":\"" + Escape(_password) + "\"}";
            }

            private static string Escape(string value)
            {
                // Backslashes are doubled before quotes are escaped, so a"b becomes a\"b and not
                // a\\"b.
                return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
            }
        }

        /// <summary>
        /// <see cref="LoginAsync">LoginAsync</see> 応答DTOモデル
        /// </summary>
        [Serializable]
        private struct LoginResponseDto
        {
            public string token;
        }
    }
}
