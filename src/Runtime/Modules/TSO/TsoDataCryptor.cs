/*
 * Encrypts and decrypts byte arrays with AES under the instance key, with a new IV stored in clear
 * in front of the ciphertext. Each operation is cut into static steps that receive all of its
 * locals by ref, so the steps share state only through those arguments and read nothing from the
 * instance but Key. A step either does one action and writes a value into state that picks the
 * next step, or sets exitMode and, for some steps, finallyTarget. Cleanup steps null-check and
 * then dispose the CryptoStream, the Aes object and the MemoryStream. Only the two return steps
 * hand back result.
 */
using System; using System.IO; using System.Security.Cryptography;
namespace CyriMex.Runtime.Modules.TSO {
    internal sealed partial class TsoDataCryptor {
        /// <summary>
        /// Key is used for both directions, so its length must be one Aes accepts (16, 24 or 32
        /// bytes); otherwise setting aes.Key or calling CreateDecryptor throws. StateTable is
        /// static and shared by all instances.
        /// </summary>
        private readonly byte[] Key; private static IntPtr[] StateTable;
        /// <summary>
        /// Disposing the decryptor stream transforms the final block and strips its padding. With a
        /// wrong key or damaged data, this is usually where a CryptographicException for bad
        /// padding appears.
        /// </summary>
        private static byte[] DecryptDisposeCryptoStream(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { cryptoStream.Dispose(); exitMode = 1; return default; }
        /// <summary>
        /// Reserves data.Length + 128 bytes so the IV and padding fit without regrowing. For
        /// example, a 100-byte input becomes 16 IV bytes plus 112 ciphertext bytes, 128 in all,
        /// well under the 228 reserved.
        /// </summary>
        private static byte[] EncryptCreateOutput(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { output = new MemoryStream(data.Length + 128); state = 4; return default; }
        /// <summary>
        /// exitMode 1 is the value that every decrypt cleanup step sets, whether it disposes
        /// something or skips.
        /// </summary>
        private static byte[] DecryptDisposeAes(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { aes.Dispose(); exitMode = 1; return default; }
        /// <summary>
        /// Null data gives state 19 and any array gives 20. An empty array, or one shorter than the
        /// IV, passes this check and fails later when the IV is copied out of it.
        /// </summary>
        private static byte[] DecryptCheckInput(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { state = (data == null ? 0 : 1) + 19; return default; }
        /// <summary>
        /// The 0-or-1 offset from the null test chooses between two adjacent numbers: a created Aes
        /// gives state 29 and a null one gives 30.
        /// </summary>
        private static byte[] DecryptCheckAes(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { state = (aes != null ? 0 : 1) + 29; return default; }
        /// <summary>
        /// Throws ArgumentNullException with a three-character argument assembled at run time from
        /// pairs of XOR-ed constants; the char array is also left in scratch.
        /// </summary>
        private static byte[] EncryptThrowNull(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { char[] chars = new char[3]; scratch = chars; chars[0] = (char)(752312747u ^ 752312793u); chars[1] = (char)(857665512u ^ 857665417u); chars[2] = (char)(1245167808u ^ 1245167799u); throw new ArgumentNullException(new string(chars)); }
        /// <summary>
        /// ToArray returns a separate array, so disposing output does not change any result already
        /// taken. Like every encrypt cleanup step, this sets exitMode 20.
        /// </summary>
        private static byte[] EncryptDisposeOutput(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { output.Dispose(); exitMode = 20; return default; }
        /// <summary>
        /// A non-null aes gives state 11 and a null one gives 12.
        /// </summary>
        private static byte[] EncryptCheckAes(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { state = (aes != null ? 0 : 1) + 11; return default; }
        /// <summary>
        /// Starts after the IV at the front of data. With a 16-byte IV and 48-byte data, offset is
        /// 16 and 32 ciphertext bytes go through the decryptor. The step then sets exitMode 4 and
        /// finallyTarget 27 instead of a next state.
        /// </summary>
        private static byte[] DecryptWriteData(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { offset = iv.Length; cryptoStream.Write(data, offset, data.Length - offset); exitMode = 4; finallyTarget = 27; return default; }
        /// <summary>
        /// Sets only exitMode 1, the same value as DecryptDisposeCryptoStream, without touching the
        /// stream.
        /// </summary>
        private static byte[] DecryptSkipCryptoStream(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { exitMode = 1; return default; }
        /// <summary>
        /// Sets only exitMode 20, matching EncryptDisposeCryptoStream without touching the stream.
        /// </summary>
        private static byte[] EncryptSkipCryptoStream(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { exitMode = 20; return default; }
        /// <summary>
        /// One of only two steps that return a non-default value: it sets exitMode 0 and returns
        /// result, which holds the IV followed by the ciphertext.
        /// </summary>
        private static byte[] EncryptReturn(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { exitMode = 0; return result; }
        /// <summary>
        /// Disposing the encryptor stream transforms the last, padded block and writes it to
        /// output. Because the stream was built without leaveOpen, this also closes output, and
        /// MemoryStream.ToArray still works after that.
        /// </summary>
        private static byte[] EncryptDisposeCryptoStream(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { cryptoStream.Dispose(); exitMode = 20; return default; }
        /// <summary>
        /// A non-null cryptoStream gives state 25 and a null one gives 26.
        /// </summary>
        private static byte[] DecryptCheckCryptoStream(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { state = (cryptoStream != null ? 0 : 1) + 25; return default; }
        /// <summary>
        /// The whole plaintext is written in one call. CryptoStream holds back any partial block
        /// until the final flush, so for 100 bytes only 96 ciphertext bytes reach output here. The
        /// step then sets exitMode 21 with finallyTarget 13.
        /// </summary>
        private static byte[] EncryptWriteData(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { cryptoStream.Write(data, 0, data.Length); exitMode = 21; finallyTarget = 13; return default; }
        /// <summary>
        /// Sets the instance key first, then reads aes.IV, which Aes generates at random, and
        /// writes it to output before any ciphertext so that decryption can read it back from the
        /// front. CreateEncryptor is called after both are fixed, so the encryptor uses this key
        /// and IV.
        /// </summary>
        private static byte[] EncryptCreateEncryptor(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { aes.Key = instance.Key; iv = aes.IV; output.Write(iv, 0, iv.Length); cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write); state = 6; return default; }
        /// <summary>
        /// A non-null output gives state 15 and a null one gives 16.
        /// </summary>
        private static byte[] EncryptCheckOutput(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { state = (output != null ? 0 : 1) + 15; return default; }
        /// <summary>
        /// Sets exitMode 0 and returns result, the plaintext copied from output; it is the only
        /// decrypt step that returns a value.
        /// </summary>
        private static byte[] DecryptReturn(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { exitMode = 0; return result; }
        /// <summary>
        /// A new Aes on each call gives each encryption its own IV. The defaults, CBC mode with
        /// PKCS7 padding and 16-byte blocks, are left unchanged.
        /// </summary>
        private static byte[] EncryptCreateAes(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { aes = Aes.Create(); state = 5; return default; }
        /// <summary>
        /// ToArray copies exactly the bytes written, not the reserved capacity: 128 bytes for a
        /// 100-byte input, not 228. The step sets exitMode 21 with finallyTarget 17.
        /// </summary>
        private static byte[] EncryptTakeResult(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { result = output.ToArray(); exitMode = 21; finallyTarget = 17; return default; }
        /// <summary>
        /// Takes the IV from the first aes.IV.Length (16) bytes of data; data shorter than that
        /// makes Array.Copy throw ArgumentException. The key and IV are passed directly to
        /// CreateDecryptor rather than set on aes, with the same default mode and padding as
        /// encryption.
        /// </summary>
        private static byte[] DecryptCreateDecryptor(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { iv = new byte[aes.IV.Length]; Array.Copy(data, iv, iv.Length); key = instance.Key; cryptoStream = new CryptoStream(output, aes.CreateDecryptor(key, iv), CryptoStreamMode.Write); state = 23; return default; }
        /// <summary>
        /// A non-null cryptoStream gives state 8 and a null one gives 9.
        /// </summary>
        private static byte[] EncryptCheckCryptoStream(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { state = (cryptoStream != null ? 0 : 1) + 8; return default; }
        /// <summary>
        /// Copies output into result. For 48-byte data this is at most 31 plaintext bytes, since
        /// the 16-byte IV and at least one padding byte are not part of it. The step sets exitMode
        /// 4 with finallyTarget 34.
        /// </summary>
        private static byte[] DecryptTakeResult(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { result = output.ToArray(); exitMode = 4; finallyTarget = 34; return default; }
        /// <summary>
        /// Null data gives state 2 and any array gives 3. An empty array is accepted and encrypts
        /// to one full block of padding, 32 bytes once the IV is added.
        /// </summary>
        private static byte[] EncryptCheckInput(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { state = (data == null ? 0 : 1) + 2; return default; }
        /// <summary>
        /// Sets only exitMode 1, like DecryptDisposeAes, and leaves aes untouched.
        /// </summary>
        private static byte[] DecryptSkipAes(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { exitMode = 1; return default; }
        /// <summary>
        /// Releases the Aes object that holds the key and sets exitMode 20, as every encrypt
        /// cleanup step does.
        /// </summary>
        private static byte[] EncryptDisposeAes(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { aes.Dispose(); exitMode = 20; return default; }
        /// <summary>
        /// A capacity of data.Length is enough, because the plaintext never exceeds data once the
        /// IV and padding are removed, so the stream does not regrow.
        /// </summary>
        private static byte[] DecryptCreateOutput(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { output = new MemoryStream(data.Length); state = 21; return default; }
        /// <summary>
        /// Throws ArgumentNullException with a nine-character argument assembled at run time from
        /// pairs of XOR-ed constants; the char array is left in scratch.
        /// </summary>
        private static byte[] DecryptThrowNull(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { char[] chars = new char[9]; scratch = chars; chars[0] = (char)(1945542658u ^ 1945542759u); chars[1] = (char)(1887063899u ^ 1887063861u); chars[2] = (char)(1683724788u ^ 1683724695u); chars[3] = (char)(795534526u ^ 795534540u); chars[4] = (char)(369590349u ^ 369590324u); chars[5] = (char)(1365514293u ^ 1365514309u); chars[6] = (char)(2121102372u ^ 2121102416u); chars[7] = (char)(314759696u ^ 314759797u); chars[8] = (char)(103433548u ^ 103433512u); throw new ArgumentNullException(new string(chars)); }
        /// <summary>
        /// Sets only exitMode 1 and leaves a null output alone.
        /// </summary>
        private static byte[] DecryptSkipOutput(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { exitMode = 1; return default; }
        /// <summary>
        /// Sets only exitMode 20 and does not touch aes.
        /// </summary>
        private static byte[] EncryptSkipAes(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { exitMode = 20; return default; }
        /// <summary>
        /// Sets only exitMode 20 and does not touch output.
        /// </summary>
        private static byte[] EncryptSkipOutput(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref CryptoStream cryptoStream, ref byte[] result, byte[] data, TsoDataCryptor instance) { exitMode = 20; return default; }
        /// <summary>
        /// This Aes supplies only the IV length and CreateDecryptor. Its own random key and IV are
        /// not used for decryption.
        /// </summary>
        private static byte[] DecryptCreateAes(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { aes = Aes.Create(); state = 22; return default; }
        /// <summary>
        /// A non-null output gives state 32 and a null one gives 33.
        /// </summary>
        private static byte[] DecryptCheckOutput(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { state = (output != null ? 0 : 1) + 32; return default; }
        /// <summary>
        /// A result already taken with ToArray is a separate array and stays valid after output is
        /// disposed.
        /// </summary>
        private static byte[] DecryptDisposeOutput(ref int state, ref int exitMode, ref int finallyTarget, Exception exception, ref object scratch, ref MemoryStream output, ref Aes aes, ref byte[] iv, ref byte[] key, ref CryptoStream cryptoStream, ref int offset, ref byte[] result, byte[] data, TsoDataCryptor instance) { output.Dispose(); exitMode = 1; return default; }
        /// <summary>
        /// Runs InitializeStateTable once, before the type is first used, and its effect is shared
        /// by all instances.
        /// </summary>
        static TsoDataCryptor() => InitializeStateTable();
    }
}
