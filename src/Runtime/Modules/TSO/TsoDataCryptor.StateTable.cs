/*
 * Encrypt and Decrypt each walk their own part of one table of step functions, passing every local
 * by reference so each step can set the next state and share streams and buffers. The try/finally
 * nesting in the two methods decides which cleanup steps run when a step throws. Each finally
 * starts at a fixed state and follows with the state that step chose. finallyTarget holds where
 * work resumes after the inner blocks, and the last step reached through it returns the method's
 * result.
 */
using System; using System.IO; using System.Security.Cryptography;
namespace CyriMex.Runtime.Modules.TSO {
    using unsafe EncryptStep = delegate*<ref int, ref int, ref int, Exception, ref object, ref MemoryStream, ref Aes, ref byte[], ref CryptoStream, ref byte[], byte[], TsoDataCryptor, byte[]>;
    using unsafe DecryptStep = delegate*<ref int, ref int, ref int, Exception, ref object, ref MemoryStream, ref Aes, ref byte[], ref byte[], ref CryptoStream, ref int, ref byte[], byte[], TsoDataCryptor, byte[]>;

    internal sealed unsafe partial class TsoDataCryptor {
        public TsoDataCryptor(byte[] key) { Key = key; }

        /// <summary>
        /// Fills the step table: encryption in states 1 to 17, decryption in states 18 to 34.
        /// </summary>
        private static void InitializeStateTable() {
            EncryptStep[] encrypt = {
                &EncryptCheckInput, &EncryptThrowNull, &EncryptCreateOutput,
                &EncryptCreateAes, &EncryptCreateEncryptor, &EncryptWriteData,
                &EncryptCheckCryptoStream, &EncryptDisposeCryptoStream, &EncryptSkipCryptoStream,
                &EncryptCheckAes, &EncryptDisposeAes, &EncryptSkipAes,
                &EncryptTakeResult,
                &EncryptCheckOutput, &EncryptDisposeOutput, &EncryptSkipOutput, &EncryptReturn };
            DecryptStep[] decrypt = {
                &DecryptCheckInput, &DecryptThrowNull, &DecryptCreateOutput,
                &DecryptCreateAes, &DecryptCreateDecryptor, &DecryptWriteData,
                &DecryptCheckCryptoStream, &DecryptDisposeCryptoStream, &DecryptSkipCryptoStream,
                &DecryptTakeResult,
                &DecryptCheckAes, &DecryptDisposeAes, &DecryptSkipAes,
                &DecryptCheckOutput, &DecryptDisposeOutput, &DecryptSkipOutput, &DecryptReturn };
            // Index 0 is left empty, so the table holds 1 + 17 + 17 = 35 entries.
            StateTable = new IntPtr[1 + encrypt.Length + decrypt.Length];
            for (int i = 0; i < encrypt.Length; i++) StateTable[1 + i] = (IntPtr)encrypt[i];
            // The decrypt offset of 18 is fixed and equals 1 + encrypt.Length. Changing the
            // encrypt list's length without changing 18 would overlap the two parts.
            for (int i = 0; i < decrypt.Length; i++) StateTable[18 + i] = (IntPtr)decrypt[i];
        }

        /// <summary>
        /// Encrypts with a fresh IV; the result is the IV followed by the ciphertext.
        /// </summary>
        internal byte[] Encrypt(byte[] data) {
            int state = 0, exitMode = 0, finallyTarget = 0; object scratch = null;
            MemoryStream output = null; Aes aes = null; byte[] iv = null; CryptoStream cryptoStream = null; byte[] result = null;
            // Step stores the requested index in state before calling, so a step sees its own
            // index and can overwrite it with the next one. The exception argument is always null
            // here.
            byte[] Step(int next) { state = next; return ((EncryptStep)StateTable[next])(ref state, ref exitMode, ref finallyTarget, null, ref scratch, ref output, ref aes, ref iv, ref cryptoStream, ref result, data, this); }
            // The first step runs at 1. The second runs at whatever state the first one left.
            Step(1); Step(state);
            try {
                Step(state);
                try {
                    Step(state);
                    try { Step(state); }
                    finally { Step(7); Step(state); }
                }
                finally { Step(10); Step(state); }
                // This step runs only after both inner finally blocks completed without an
                // exception.
                Step(finallyTarget);
            }
            finally { Step(14); Step(state); }
            // Only this final step's return value is the method's result; the values of all
            // earlier steps are discarded.
            return Step(finallyTarget);
        }

        /// <summary>
        /// Decrypts what Encrypt wrote with the same key.
        /// </summary>
        internal byte[] Decrypt(byte[] data) {
            // Decrypt also keeps an offset and a key buffer that its steps fill.
            int state = 0, exitMode = 0, finallyTarget = 0, offset = 0; object scratch = null;
            MemoryStream output = null; Aes aes = null; byte[] iv = null, key = null; CryptoStream cryptoStream = null; byte[] result = null;
            byte[] Step(int next) { state = next; return ((DecryptStep)StateTable[next])(ref state, ref exitMode, ref finallyTarget, null, ref scratch, ref output, ref aes, ref iv, ref key, ref cryptoStream, ref offset, ref result, data, this); }
            Step(18); Step(state);
            try {
                Step(state);
                try {
                    Step(state);
                    try { Step(state); }
                    finally { Step(24); Step(state); }
                    // Unlike Encrypt, the continuation through finallyTarget runs here, before the
                    // Aes finally.
                    Step(finallyTarget);
                }
                finally { Step(28); Step(state); }
            }
            finally { Step(31); Step(state); }
            // The step at finallyTarget returns the decrypted bytes.
            return Step(finallyTarget);
        }
    }
}
