/*
 * Uploads an item's data to the TSO item service through one PostItemAsync call, choosing a file
 * type from the descriptor's item type. A descriptor with no ItemId creates a new item; one with
 * an ItemId updates that item. When asked, the descriptor then records the environment, the new id
 * and an upload timestamp. ExportItem turns the descriptor's GameObject into a byte array through
 * VciItemExporter.
 */
using System;
using System.Globalization;
using Cysharp.Threading.Tasks;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Modules.TSO;

namespace CyriMex.Runtime.Components
{
    internal static class TsoItemUploader
    {
        /// <summary>
        /// Both descriptor and tsoData are dereferenced, so neither may be null. Every write to the
        /// descriptor comes after the awaited post, so a failed request leaves the descriptor
        /// unchanged.
        /// </summary>
        internal static async UniTask UploadAsync(TsoItemDescriptor descriptor, TsoData tsoData, byte[] data, bool applyToDescriptor)
        {
            TsoItemFileType itemKind;
            // Only Prop and Environment items can be uploaded; any other item type throws before a
            // request is sent.
            switch (descriptor.VciItemType)
            {
                case VciItemType.Prop:
                    itemKind = TsoItemFileType.Vrm;
                    break;
                case VciItemType.Environment:
                    itemKind = TsoItemFileType.Vci;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // A null or empty ItemId takes the create path. There, null is passed as the id and
            // the id returned by the service is kept.
            if (string.IsNullOrEmpty(descriptor.ItemId))
            {
                // The request name is assembled at run time from XORed character codes rather than
                // written as a literal.
                string createName = new string(new[]
                {
                    (char)(1524808563U ^ 1524808485U),
                    (char)(1848374363U ^ 1848374296U),
                    (char)(1569702417U ^ 1569702488U),
                    (char)(311797773U ^ 311797826U),
                    (char)(483242206U ^ 483242172U),
                    (char)(1104705009U ^ 1104704923U),
                    (char)(417294378U ^ 417294415U),
                    (char)(1996578248U ^ 1996578219U),
                    (char)(1276210141U ^ 1276210089U),
                    (char)(496877274U ^ 496877300U),
                    (char)(1296357116U ^ 1296357002U),
                    (char)(680112782U ^ 680112877U),
                    (char)(2079315169U ^ 2079315080U)
                });
                var result = await TsoItemApi.PostItemAsync(
                    tsoData.TsoEnvironment, tsoData.AccessToken, null, itemKind, data, createName, default);
                // The environment and id are stored together so that the next call with this
                // descriptor takes the update path.
                if (applyToDescriptor)
                {
                    descriptor.TsoEnvironment = tsoData.TsoEnvironment;
                    descriptor.ItemId = result.itemId;
                }
            }
            else
            {
                // On the update path the existing id is sent, the result is not read, and the
                // ItemId stays as it was.
                string updateName = new string(new[]
                {
                    (char)(1101612178U ^ 1101612228U),
                    (char)(438805894U ^ 438805957U),
                    (char)(635837202U ^ 635837275U),
                    (char)(386089482U ^ 386089541U),
                    (char)(2134234023U ^ 2134234053U),
                    (char)(229576280U ^ 229576242U),
                    (char)(445711934U ^ 445711963U),
                    (char)(1702054685U ^ 1702054782U),
                    (char)(1261636489U ^ 1261636605U),
                    (char)(839212914U ^ 839212892U),
                    (char)(420935635U ^ 420935589U),
                    (char)(1723450126U ^ 1723450221U),
                    (char)(1626908432U ^ 1626908537U)
                });
                await TsoItemApi.PostItemAsync(
                    tsoData.TsoEnvironment, tsoData.AccessToken, descriptor.ItemId, itemKind, data, updateName, default);
            }

            // This runs after either path succeeds, so the timestamp marks the last completed
            // upload.
            if (applyToDescriptor)
            {
                string timestampFormat = new string(new[]
                {
                    (char)(1351071279U ^ 1351071322U)
                });
                // The invariant culture keeps the stored text independent of the machine's locale,
                // and the time is UTC, as the format's zone marker says.
                descriptor.LastUpdatedAt = DateTime.UtcNow.ToString(timestampFormat, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns the exporter's bytes for the descriptor's GameObject without checking or
        /// changing them.
        /// </summary>
        internal static byte[] ExportItem(TsoItemDescriptor descriptor)
        {
            return VciItemExporter.Export(descriptor.gameObject);
        }
    }
}
