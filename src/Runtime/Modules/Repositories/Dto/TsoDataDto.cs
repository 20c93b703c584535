/*
 * A serializable mirror of TsoData for storage, using public fields so a serializer can write
 * them. The environment is held as SavedTsoEnvironment rather than TsoEnvironment.
 */
namespace CyriMex.Runtime.Modules.Repositories.Dto
{
    using System;
    using Runtime.Common;
    using Modules.TSO;

    [Serializable]
    internal struct TsoDataDto
    {
        /// <summary>
        /// TsoDataConverter.ToModel does not read this field, so whatever it holds has no effect on
        /// the restored model.
        /// </summary>
        public SavedTsoEnvironment TsoEnvironment;
        public string AccessToken;
        public string RefreshToken;
        /// <summary>
        /// Unlike the environment, this flag and both tokens are copied through unchanged in both
        /// directions.
        /// </summary>
        public bool IsSaveToken;

        public TsoDataDto(SavedTsoEnvironment tsoEnvironment, string accessToken, string refreshToken, bool isSaveToken)
        {
            TsoEnvironment = tsoEnvironment;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            IsSaveToken = isSaveToken;
        }

        /// <summary>
        /// The model's own environment is not carried over; the saved form always gets
        /// SavedTsoEnvironment.Prod.
        /// </summary>
        public static TsoDataDto FromModel(TsoData model)
        {
            return new TsoDataDto(SavedTsoEnvironment.Prod,
                model.AccessToken,
                model.RefreshToken,
                model.IsSaveToken);
        }
    }
}
