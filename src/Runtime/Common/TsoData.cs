/*
 * Holds an immutable token snapshot for one environment: the access and refresh tokens plus a flag
 * telling whether they should be saved. The two availability checks are worked out from whether
 * the token strings are non-empty.
 */
namespace CyriMex.Runtime.Common
{
    internal readonly struct TsoData
    {
        private readonly TsoEnvironment _tsoEnvironment;

        private readonly string _accessToken;
        private readonly string _refreshToken;
        private readonly bool _isSaveToken;

        public TsoData(TsoEnvironment tsoEnvironment, string accessToken, string refreshToken, bool isSaveToken)
        {
            _tsoEnvironment = tsoEnvironment;
            _accessToken = accessToken;
            _refreshToken = refreshToken;
            _isSaveToken = isSaveToken;
        }

        public bool IsSaveToken => _isSaveToken;
        /// <summary>
        /// True only when AccessToken is neither null nor empty. A default struct has null tokens,
        /// so it reports false here and in IsRefreshTokenAvailable.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrEmpty(AccessToken);
        public bool IsRefreshTokenAvailable => !string.IsNullOrEmpty(RefreshToken);
        public TsoEnvironment TsoEnvironment => _tsoEnvironment;
        public string AccessToken => _accessToken;
        public string RefreshToken => _refreshToken;
    }
}
