/*
 * Turns a saved token record back into a TsoData model.
 */
namespace CyriMex.Runtime.Components.Converters
{
    using Runtime.Common;
    using Modules.Repositories.Dto;
    using UnityEngine;
    internal static class TsoDataConverter
    {
        public static TsoData ToModel(TsoDataDto dto)
        {
            // The dto's stored environment is never read; every converted model gets
            // TsoEnvironment.Prod.
            return new TsoData(tsoEnvironment: TsoEnvironment.Prod,
                accessToken: dto.AccessToken,
                refreshToken: dto.RefreshToken,
                isSaveToken: dto.IsSaveToken);
        }
    }
}
