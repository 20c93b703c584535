using System; using System.IO; using System.Security.Cryptography;
namespace CyriMex.Runtime.Modules.TSO.GetSigOfMethodDefRange.ReadIntremoveCancelKeyPress {
    using unsafe EncryptStep = delegate*<ref int, ref int, ref int, Exception, ref object, ref MemoryStream, ref Aes, ref byte[], ref CryptoStream, ref byte[], byte[], VTVECTORGetDecimalDigitValue, byte[]>;
    using unsafe DecryptStep = delegate*<ref int, ref int, ref int, Exception, ref object, ref MemoryStream, ref Aes, ref byte[], ref byte[], ref CryptoStream, ref int, ref byte[], byte[], VTVECTORGetDecimalDigitValue, byte[]>;

    internal sealed unsafe partial class VTVECTORGetDecimalDigitValue {
        public VTVECTORGetDecimalDigitValue(byte[] key) { GCHandleTypeSetField = key; }

        /// <summary>
        /// Fills the step table: encryption in states 1 to 17, decryption in states 18 to 34.
        /// </summary>
        private static void getExceptionObjectLdindI() {
            EncryptStep[] encrypt = {
                &KerbProxyLogonGetInteropFieldTypeAndNameFromXmlElement, &getNegativeSignFormIdna, &IidParameterIndexVectorToListAdapter,
                &GetEnvoyChainForProxyDeploymentMetadataDeploymentProviderCodebase, &StartListeningcbAlignment, &getHasFlushedFinalBlockIsAutoClass,
                &INVOKEPROPERTYGETgetTypeInformation, &XmlFieldOrderOptionsetProviderType, &CMSSECTIONIDCATEGORYINSTANCESECTIONResolver,
                &TrustManagerContextIsSurrogatePair, &ISymbolWriterConvertToUtf, &ObjectDisposedRegKeyClosedNoInlining,
                &LoadPolicyLevelFromFileAssemblyReferenceDependentAssemblySupportUrl,
                &EncodingIsOneWay, &getOutArgsgetIsReady, &UseExistingKeyASCII, &LargestWindowHeightLdindRef };
            DecryptStep[] decrypt = {
                &IsEnumDefinedTokenizerStringBlock, &UmAlQuraCalendarSetMethod, &SetByteRSASignaturePaddingMode,
                &OverlappedDataStatusLevel, &getTimeSeparatorIConnectionPointContainer, &UnmanagedCodeIsCurrentActivityActive,
                &getObjectFlagsConvertTimeBySystemTimeZoneId, &TruncateMoveNext, &setLongDatePatterngetIsAsync,
                &EvidenceTypeGeneratedGC,
                &FilterLevelV, &GetTypesFilters, &MethodCacheFlagsKeyEventRecord,
                &ErrorCallbackInsufficientExecutionStackException, &getChannelNameMemberListType, &NotInProgressIConstructionCallMessage, &InlineValueGac };
            UtcDateTimeBlue = new IntPtr[1 + encrypt.Length + decrypt.Length];
            for (int i = 0; i < encrypt.Length; i++) UtcDateTimeBlue[1 + i] = (IntPtr)encrypt[i];
            for (int i = 0; i < decrypt.Length; i++) UtcDateTimeBlue[18 + i] = (IntPtr)decrypt[i];
        }

        /// <summary>
        /// Encrypts with a fresh IV; the result is the IV followed by the ciphertext.
        /// </summary>
        internal byte[] CreateTypeInfoITypeLibImporterNotifySink(byte[] data) {
            int state = 0, exitMode = 0, finallyTarget = 0; object scratch = null;
            MemoryStream output = null; Aes aes = null; byte[] iv = null; CryptoStream cryptoStream = null; byte[] result = null;
            byte[] Step(int next) { state = next; return ((EncryptStep)UtcDateTimeBlue[next])(ref state, ref exitMode, ref finallyTarget, null, ref scratch, ref output, ref aes, ref iv, ref cryptoStream, ref result, data, this); }
            Step(1); Step(state);
            try {
                Step(state);
                try {
                    Step(state);
                    try { Step(state); }
                    finally { Step(7); Step(state); }
                }
                finally { Step(10); Step(state); }
                Step(finallyTarget);
            }
            finally { Step(14); Step(state); }
            return Step(finallyTarget);
        }

        /// <summary>
        /// Decrypts what CreateTypeInfoITypeLibImporterNotifySink wrote with the same key.
        /// </summary>
        internal byte[] AwaitTaskContinuationGetAssemblies(byte[] data) {
            int state = 0, exitMode = 0, finallyTarget = 0, offset = 0; object scratch = null;
            MemoryStream output = null; Aes aes = null; byte[] iv = null, key = null; CryptoStream cryptoStream = null; byte[] result = null;
            byte[] Step(int next) { state = next; return ((DecryptStep)UtcDateTimeBlue[next])(ref state, ref exitMode, ref finallyTarget, null, ref scratch, ref output, ref aes, ref iv, ref key, ref cryptoStream, ref offset, ref result, data, this); }
            Step(18); Step(state);
            try {
                Step(state);
                try {
                    Step(state);
                    try { Step(state); }
                    finally { Step(24); Step(state); }
                    Step(finallyTarget);
                }
                finally { Step(28); Step(state); }
            }
            finally { Step(31); Step(state); }
            return Step(finallyTarget);
        }
    }
}
