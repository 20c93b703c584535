/*
 * Maps each TsoEnvironment to its connection settings (base URL, host, application id and key)
 * through four lookup tables, and builds item URLs from the base URL. Only Prod has entries, so
 * every getter throws KeyNotFoundException for any other environment value.
 */
namespace CyriMex.Runtime.Modules.TSO.Endpoints
{
    using System.Collections.Generic;
    using Runtime.Common;

    internal static partial class TsoEndpoints
    {
        /// <summary>
        /// The maps are typed as IReadOnlyDictionary, so code holding these references cannot add
        /// or change entries after static initialization.
        /// </summary>
        private static readonly IReadOnlyDictionary<TsoEnvironment, string> _baseUrlMap = new Dictionary<TsoEnvironment, string>
        {
            {
                TsoEnvironment.Prod,
                "https://api.service.example"
            }
        };

        private static readonly IReadOnlyDictionary<TsoEnvironment, string> _hostMap = new Dictionary<TsoEnvironment, string>
        {
            { TsoEnvironment.Prod, "api.service.example" }
        };

        private static readonly IReadOnlyDictionary<TsoEnvironment, string> _appIdMap = new Dictionary<TsoEnvironment, string>
        {
            {
                TsoEnvironment.Prod,
                "YOUR_APP_ID"
            }
        };

        private static readonly IReadOnlyDictionary<TsoEnvironment, string> _appKeyMap = new Dictionary<TsoEnvironment, string>
        {
            { TsoEnvironment.Prod, "YOUR_APP_KEY" }
        };

        /// <summary>
        /// Unlike the maps, Prefix and Suffix are plain public fields, so any caller can reassign
        /// them.
        /// </summary>
        public static string Prefix = "PREFIX";

        public static string Suffix = "SUFFIX";

        public static string GetBaseUrl(TsoEnvironment tsoEnvironment) => _baseUrlMap[tsoEnvironment];

        public static string GetHost(TsoEnvironment tsoEnvironment) => _hostMap[tsoEnvironment];

        public static string GetAppId(TsoEnvironment tsoEnvironment) => _appIdMap[tsoEnvironment];

        public static string GetAppKey(TsoEnvironment tsoEnvironment) => _appKeyMap[tsoEnvironment];

        public static string BuildItemUrl(TsoEnvironment tsoEnvironment, string itemId)
        {
            // Joins the base URL, the first fixed segment, the item id and the second segment.
            // string.Concat treats a null itemId as empty, so the two segments then sit side by
            // side. A non-Prod environment throws during the base URL lookup before anything is
            // joined.
            return string.Concat(GetBaseUrl(tsoEnvironment), "PATH_SEGMENT_1", itemId, "PATH_SEGMENT_2");
        }
    }
}
