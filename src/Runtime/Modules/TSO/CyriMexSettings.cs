/*
 * Provides a ScriptableObject settings type with two static helpers. One returns the instance it
 * is given; the other creates a new instance and hands it to ToolKitAssetLoader.CreateAsset under
 * a name assembled at run time. Both report their result through the ref parameters and set exit
 * code 3. The static constructor calls InitializeStateTable before first use.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace CyriMex.Runtime.Modules.TSO
{
    internal sealed partial class CyriMexSettings : ScriptableObject
    {
        static nint[] StateTable;

        /// <summary>
        /// Returns the given instance without checking it, so a null instance comes back as null.
        /// </summary>
        static CyriMexSettings ReturnInstance(
            ref int state,
            ref int exitCode,
            ref int step,
            ref object scratch,
            ref CyriMexSettings instance)
        {
            exitCode = 3;
            return instance;
        }

        /// <summary>
        /// Creates a new instance, stores it in the ref parameter, then passes it with an
        /// 18-character name to ToolKitAssetLoader.CreateAsset. It always sets exitCode
        /// to 3.
        /// </summary>
        static CyriMexSettings CreateAndSaveInstance(
            ref int state,
            ref int exitCode,
            ref int step,
            ref object scratch,
            ref CyriMexSettings instance)
        {
            instance = CreateInstance<CyriMexSettings>();
            var nameChars = new char[18];
            // The buffer is also stored in scratch, so the caller receives the same array that is
            // filled with the name below.
            scratch = nameChars;
            uint[] encodedPairs =
            {
                1842956382u, 1842956296u, 364018235u, 364018264u, 636644864u, 636644980u,
                1260341468u, 1260341431u, 438673562u, 438673609u, 34747612u, 34747577u,
                477555864u, 477555948u, 1510137908u, 1510137920u, 80995989u, 80996092u,
                566420169u, 566420135u, 1660876403u, 1660876308u, 205343452u, 205343407u,
                2011470222u, 2011470240u, 928169788u, 928169821u, 1240685946u, 1240685833u,
                2050913959u, 2050914004u, 473060041u, 473060012u, 1929889922u, 1929890038u
            };
            for (int i = 0; i < nameChars.Length; i++)
            {
                // Character i is the XOR of the values at indices 2i and 2i+1, cut to 16 bits, so
                // the 36 values yield exactly 18 characters.
                nameChars[i] = unchecked((char)(encodedPairs[i * 2] ^ encodedPairs[i * 2 + 1]));
            }
            ToolKitAssetLoader.CreateAsset(instance, new string(nameChars));
            exitCode = 3;
            return instance;
        }

        static CyriMexSettings() => InitializeStateTable();
    }
}
