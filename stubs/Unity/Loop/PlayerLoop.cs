// Stand-in for Unity's player loop (UnityEngine.LowLevel.PlayerLoop, PlayerLoopSystem and the UnityEngine.PlayerLoop system types).
using System;
using UnityEditor;

namespace UnityEngine.LowLevel
{
    /// <summary>
    /// Unity's struct also carries native updateFunction and loopConditionFunction pointers; this
    /// one has only the type, the subsystems and the managed delegate.
    /// </summary>
    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();

        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;

        public override string ToString() => type?.Name;
    }

    public static class PlayerLoop
    {
        static readonly object gate = new object();
        static PlayerLoopSystem current = GetDefaultPlayerLoop();

        // The phases of a frame in Unity's order. In edit mode the editor does not run them; it keeps what is inserted.
        public static PlayerLoopSystem GetDefaultPlayerLoop()
        {
            static PlayerLoopSystem Phase(Type type, params PlayerLoopSystem[] subSystems) => new PlayerLoopSystem { type = type, subSystemList = subSystems };
            // Unity's default loop has several subsystems under every phase; here only Update has
            // any, and only these two.
            return new PlayerLoopSystem
            {
                subSystemList = new[]
                {
                    Phase(typeof(UnityEngine.PlayerLoop.TimeUpdate)),
                    Phase(typeof(UnityEngine.PlayerLoop.Initialization)),
                    Phase(typeof(UnityEngine.PlayerLoop.EarlyUpdate)),
                    Phase(typeof(UnityEngine.PlayerLoop.FixedUpdate)),
                    Phase(typeof(UnityEngine.PlayerLoop.PreUpdate)),
                    Phase(typeof(UnityEngine.PlayerLoop.Update),
                        new PlayerLoopSystem { type = typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate) },
                        new PlayerLoopSystem { type = typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedTasks) }),
                    Phase(typeof(UnityEngine.PlayerLoop.PreLateUpdate)),
                    Phase(typeof(UnityEngine.PlayerLoop.PostLateUpdate)),
                },
            };
        }

        public static PlayerLoopSystem GetCurrentPlayerLoop()
        {
            lock (gate) return current;
        }

        public static void SetPlayerLoop(PlayerLoopSystem loop)
        {
            lock (gate) current = loop;
        }

    }
}

namespace UnityEngine.PlayerLoop
{
    public struct TimeUpdate { }
    public struct Initialization { }
    public struct EarlyUpdate { }
    public struct FixedUpdate { }
    public struct PreUpdate { }

    public struct Update
    {
        public struct ScriptRunDelayedDynamicFrameRate { }
        public struct ScriptRunDelayedTasks { }
    }

    public struct PreLateUpdate { }
    public struct PostLateUpdate { }
}
