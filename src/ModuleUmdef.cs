using System;
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEditor;
using UnityEditor.PackageManager;
using UnityEngine;
using UnityEngine.Networking;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Common.EditorUtils;
using CyriMex.Runtime.Common.Helper;
using CyriMex.Runtime.Common.Logging;
using CyriMex.Runtime.Components.AccountManagement.AccountAuthentication;
using CyriMex.Runtime.Components.AccountManagement.AccountAuthentication.Data;
using CyriMex.Runtime.Components.GetAssemblyManifestA;
using CyriMex.Runtime.Components.TsoGetter;
using CyriMex.Runtime.Components.TsoGetter.Common;
using CyriMex.Runtime.Modules.TSO.ExportSoapThumprintPromiseFlags;
using CyriMex.Runtime.Modules.TSO.ForwardContractMessageMixAgentGetAllSignatures;
using CyriMex.Runtime.Modules.TSO.GetSigOfMethodDefRange.ReadIntremoveCancelKeyPress;
using CyriMex.Runtime.Modules.TSO.OptionalFieldsBonusCalendarSectionStandardRulesIndex;
using CyriMex.Runtime.Modules.TSO.VARFLAGFRESTRICTEDCMSSECTIONIDCOUNTERSETSECTION;
using VRMShaders;
using VRMShaders.VRM10.MToon10.Runtime;
using ColliderShape = CyriMex.Runtime.Common.ColliderShape;
using FileAccess = System.IO.FileAccess;
using FormatException = System.FormatException;

/// <summary>
/// IsGlobalTypeDefTokenPublisher is a public static byte with no initializer, so it starts at 0.
/// </summary>
internal class Module
{
    public static byte IsGlobalTypeDefTokenPublisher;
}

public class DefineMethodOverrideIAssemblyReferenceDependentAssemblyEntry
{
    /// <summary>
    /// This static flag has no initializer, so it starts as false until something assigns it.
    /// </summary>
    internal static bool cg;
}
