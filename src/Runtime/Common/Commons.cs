/*
 * Declares two enums: a single-value environment enum, and an item type whose two values carry
 * Inspector display names.
 */
using System;
using UnityEditor;
using UnityEngine;
using VCI;
using CyriMex.Runtime.Common;

namespace CyriMex.Runtime.Common
{
    internal enum TsoEnvironment
    {
        Prod
    }

    internal enum VciItemType
    {
        [InspectorName("アイテム")]
        Prop,

        [InspectorName("ロケーション")]
        Environment
    }
}
