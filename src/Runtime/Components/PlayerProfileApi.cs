/*
 * Fetches the current player's profile over HTTP and turns the JSON reply into an immutable value.
 * GetProfileAsync builds a URL from the environment's base URL plus a fixed suffix, sends a GET
 * request carrying the access token and two further fixed headers, and waits for the reply. It
 * then either throws ProfileRequestException on a network or HTTP error, or parses the body into
 * the private ProfileResponseDto and copies that into a Profile. The static constructor fills
 * PathSuffix once, before any member of the class is used. No state is shared between calls, since
 * each call creates and disposes its own request.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using CyriMex.Runtime.Common;

namespace CyriMex.Runtime.Components
{
    /// <summary>
    /// Being internal, the class and GetProfileAsync are reachable only from code in the same
    /// assembly.
    /// </summary>
    internal static class PlayerProfileApi
    {
        /// <summary>
        /// Read-only result handed to callers; every member is get-only and set solely by the
        /// constructor, so a Profile cannot change after GetProfileAsync returns it.
        /// </summary>
        public readonly struct Profile
        {
            public int UserId { get; }
            public string Name { get; }
            public string ProfileText { get; }
            public string Icon { get; }
            public bool IsBanned { get; }
            public int Balance { get; }

            /// <summary>
            /// Copies the six values unchanged with no validation, so a null name, text or icon
            /// from the reply passes straight through.
            /// </summary>
            public Profile(int userId, string name, string profileText, string icon, bool isBanned, int balance)
            {
                UserId = userId;
                Name = name;
                ProfileText = profileText;
                Icon = icon;
                IsBanned = isBanned;
                Balance = balance;
            }
        }

        /// <summary>
        /// Raised when the request fails at the network or HTTP level; its message is whatever
        /// UnityWebRequest reported in error.
        /// </summary>
        [Serializable]
        public class ProfileRequestException : Exception
        {
            public ProfileRequestException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Shape that JsonUtility deserializes into. JsonUtility fills public fields, not
        /// properties, so this type uses public fields whose names must match the JSON keys
        /// exactly, while Profile uses get-only properties that JsonUtility could not fill.
        /// </summary>
        [Serializable]
        private struct ProfileResponseDto
        {
            /// <summary>
            /// A key missing from the reply leaves its field at the default: 0 for userId and
            /// balance, null for the strings, false for isBanned.
            /// </summary>
            public int userId;
            public string name;
            public string profileText;
            public string icon;
            public bool isBanned;
            public int balance;
        }

        /// <summary>
        /// Assigned once, in the static constructor.
        /// </summary>
        private static string PathSuffix;

        /// <summary>
        /// The runtime runs this once, before the first access to any static member, so PathSuffix
        /// is set before GetProfileAsync can run; its five characters are each the XOR of two
        /// integer constants narrowed to char.
        /// </summary>
        static PlayerProfileApi()
        {
            PathSuffix = new string(new char[5]
            {
                unchecked((char)(568042418u ^ 568042397u)),
                unchecked((char)(491714533u ^ 491714448u)),
                unchecked((char)(1822250065u ^ 1822250018u)),
                unchecked((char)(33350804u ^ 33350897u)),
                unchecked((char)(292591474u ^ 292591360u))
            });
        }

        /// <summary>
        /// Either returns a Profile or throws: ProfileRequestException on a network or HTTP error,
        /// or OperationCanceledException if the token is cancelled by the time the response
        /// arrives. The token is not passed to the send itself.
        /// </summary>
        public static async UniTask<Profile> GetProfileAsync(TsoEnvironment environment, string accessToken, CancellationToken cancellationToken)
        {
            // The five-character suffix is appended directly to the base URL, so the base URL must
            // supply any separator needed between them.
            string url = CyriMex.Runtime.Modules.TSO.Endpoints.TsoEndpoints.GetBaseUrl(environment)
                + new string(new char[5]
                {
                    unchecked((char)(363675555u ^ 363675532u)),
                    unchecked((char)(46166887u ^ 46166802u)),
                    unchecked((char)(1187274836u ^ 1187274791u)),
                    unchecked((char)(1332361784u ^ 1332361821u)),
                    unchecked((char)(389931416u ^ 389931498u))
                });

            // The using block disposes the request on every exit path, including both throws
            // below.
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                // First header: its name and value are built from constant characters at run time,
                // with accessToken appended after the fixed value prefix; a null token
                // concatenates as empty, leaving only the prefix.
                request.SetRequestHeader(
                    new string(new char[13]
                    {
                        unchecked((char)(571679056u ^ 571678993u)),
                        unchecked((char)(1731668337u ^ 1731668228u)),
                        unchecked((char)(1970255808u ^ 1970255796u)),
                        unchecked((char)(1800833783u ^ 1800833695u)),
                        unchecked((char)(887023584u ^ 887023503u)),
                        unchecked((char)(108516882u ^ 108516960u)),
                        unchecked((char)(1959058566u ^ 1959058671u)),
                        unchecked((char)(752210939u ^ 752210817u)),
                        unchecked((char)(1046948313u ^ 1046948280u)),
                        unchecked((char)(1263586360u ^ 1263586380u)),
                        unchecked((char)(1035964695u ^ 1035964798u)),
                        unchecked((char)(1698774724u ^ 1698774699u)),
                        unchecked((char)(609031598u ^ 609031616u))
                    }),
                    new string(new char[7]
                    {
                        unchecked((char)(1859181129u ^ 1859181067u)),
                        unchecked((char)(518718716u ^ 518718617u)),
                        unchecked((char)(849731572u ^ 849731477u)),
                        unchecked((char)(418059303u ^ 418059349u)),
                        unchecked((char)(715906473u ^ 715906508u)),
                        unchecked((char)(2046032050u ^ 2046032064u)),
                        unchecked((char)(1107974883u ^ 1107974851u))
                    }) + accessToken);

                // Second header; both its name and its value are fixed and depend on no argument.
                request.SetRequestHeader(
                    new string(new char[12]
                    {
                        unchecked((char)(1582445227u ^ 1582445288u)),
                        unchecked((char)(67590628u ^ 67590539u)),
                        unchecked((char)(1109425942u ^ 1109426040u)),
                        unchecked((char)(1730982175u ^ 1730982251u)),
                        unchecked((char)(1792076885u ^ 1792076848u)),
                        unchecked((char)(748432984u ^ 748432950u)),
                        unchecked((char)(1384062918u ^ 1384062898u)),
                        unchecked((char)(646316204u ^ 646316161u)),
                        unchecked((char)(1580446578u ^ 1580446502u)),
                        unchecked((char)(1515064090u ^ 1515064163u)),
                        unchecked((char)(1257330136u ^ 1257330088u)),
                        unchecked((char)(1518157986u ^ 1518158023u))
                    }),
                    new string(new char[24]
                    {
                        unchecked((char)(329181442u ^ 329181539u)),
                        unchecked((char)(464740666u ^ 464740682u)),
                        unchecked((char)(1242223275u ^ 1242223323u)),
                        unchecked((char)(442908200u ^ 442908228u)),
                        unchecked((char)(2038403518u ^ 2038403543u)),
                        unchecked((char)(1487802690u ^ 1487802657u)),
                        unchecked((char)(667316476u ^ 667316381u)),
                        unchecked((char)(873973223u ^ 873973139u)),
                        unchecked((char)(1171423252u ^ 1171423357u)),
                        unchecked((char)(1510315719u ^ 1510315688u)),
                        unchecked((char)(1338618137u ^ 1338618231u)),
                        unchecked((char)(1809546113u ^ 1809546158u)),
                        unchecked((char)(716929483u ^ 716929467u)),
                        unchecked((char)(1067113386u ^ 1067113432u)),
                        unchecked((char)(526918748u ^ 526918707u)),
                        unchecked((char)(1409754352u ^ 1409754258u)),
                        unchecked((char)(1789585806u ^ 1789585890u)),
                        unchecked((char)(738087197u ^ 738087288u)),
                        unchecked((char)(1282768553u ^ 1282768580u)),
                        unchecked((char)(2073505750u ^ 2073505789u)),
                        unchecked((char)(1970052993u ^ 1970053099u)),
                        unchecked((char)(1492633115u ^ 1492633192u)),
                        unchecked((char)(870953001u ^ 870953030u)),
                        unchecked((char)(686465990u ^ 686465960u))
                    }));

                // Third fixed header; all three headers are set here because they must be in place
                // before SendWebRequest starts the request.
                request.SetRequestHeader(
                    new string(new char[6]
                    {
                        unchecked((char)(1766541841u ^ 1766541904u)),
                        unchecked((char)(1741713062u ^ 1741713093u)),
                        unchecked((char)(398257307u ^ 398257400u)),
                        unchecked((char)(896782491u ^ 896782590u)),
                        unchecked((char)(1852708619u ^ 1852708731u)),
                        unchecked((char)(1790637295u ^ 1790637211u))
                    }),
                    new string(new char[31]
                    {
                        unchecked((char)(246158216u ^ 246158313u)),
                        unchecked((char)(171568199u ^ 171568183u)),
                        unchecked((char)(406666775u ^ 406666855u)),
                        unchecked((char)(1654407813u ^ 1654407913u)),
                        unchecked((char)(1627241687u ^ 1627241662u)),
                        unchecked((char)(236412074u ^ 236412105u)),
                        unchecked((char)(1054804083u ^ 1054803986u)),
                        unchecked((char)(1704741988u ^ 1704741904u)),
                        unchecked((char)(461125073u ^ 461125048u)),
                        unchecked((char)(650146252u ^ 650146211u)),
                        unchecked((char)(422758521u ^ 422758423u)),
                        unchecked((char)(461354360u ^ 461354327u)),
                        unchecked((char)(1641548844u ^ 1641548890u)),
                        unchecked((char)(1337797227u ^ 1337797125u)),
                        unchecked((char)(1287628397u ^ 1287628297u)),
                        unchecked((char)(4022165u ^ 4022203u)),
                        unchecked((char)(139081665u ^ 139081653u)),
                        unchecked((char)(12084504u ^ 12084592u)),
                        unchecked((char)(1275371992u ^ 1275371965u)),
                        unchecked((char)(1070287637u ^ 1070287718u)),
                        unchecked((char)(1722054205u ^ 1722054232u)),
                        unchecked((char)(1847812431u ^ 1847812394u)),
                        unchecked((char)(1767502548u ^ 1767502512u)),
                        unchecked((char)(1799284481u ^ 1799284527u)),
                        unchecked((char)(19613488u ^ 19613510u)),
                        unchecked((char)(471299888u ^ 471299841u)),
                        unchecked((char)(1323484594u ^ 1323484569u)),
                        unchecked((char)(1379190412u ^ 1379190502u)),
                        unchecked((char)(346121973u ^ 346121862u)),
                        unchecked((char)(313980313u ^ 313980406u)),
                        unchecked((char)(921034197u ^ 921034171u))
                    }));

                // Suspends until the request completes; nothing in this method aborts it early.
                await request.SendWebRequest();
                // Cancellation is checked only after completion, so a cancelled call still waits
                // for the full response, then throws before any error check or parsing.
                cancellationToken.ThrowIfCancellationRequested();

                // isNetworkError covers failures to reach the server, and isHttpError covers
                // replies with an error status such as 401 or 500. Both lead to the same exception
                // type, so callers can tell them apart only by the message.
                if (request.isNetworkError || request.isHttpError)
                {
                    throw new ProfileRequestException(request.error);
                }

                // The body is parsed only after a success status. A body that is not valid JSON
                // makes FromJson throw, and that exception propagates unchanged rather than as
                // ProfileRequestException.
                ProfileResponseDto profileResponseDto = JsonUtility.FromJson<ProfileResponseDto>(request.downloadHandler.text);
                // Copies each DTO field into the matching constructor parameter in declaration
                // order; for example, a reply with userId 42 and balance 150 yields a Profile
                // whose UserId is 42 and whose Balance is 150.
                return new Profile(profileResponseDto.userId, profileResponseDto.name, profileResponseDto.profileText, profileResponseDto.icon, profileResponseDto.isBanned, profileResponseDto.balance);
            }
        }
    }
}
