/*
 * Declares two classes, each holding only a single static field: a byte on Module and a bool on
 * the second class. Neither class declares any method.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using UnityEngine.Networking;
using CyriMex.Runtime.Common;
using CyriMex.Runtime.Components;
using CyriMex.Runtime.Modules.TSO;
using VRMShaders;
using FileAccess = System.IO.FileAccess;
using FormatException = System.FormatException;

internal class Module
{
    public static byte IsGlobalTypeDefTokenPublisher;
}

public class DefineMethodOverrideIAssemblyReferenceDependentAssemblyEntry
{
    internal static bool cg;
}
