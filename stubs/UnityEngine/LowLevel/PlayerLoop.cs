// Stand-in for UnityEngine.LowLevel.PlayerLoop: the tree of update systems that EngineLoop runs each frame; UniTask
// inserts its runners into it. The built-in systems carry the engine's own work as their delegates.
using System;

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
        public IntPtr updateFunction;
        public IntPtr loopConditionFunction;

        public delegate void UpdateFunction();

        public override string ToString() => type?.Name;
    }

    public static class PlayerLoop
    {
        private static PlayerLoopSystem _current = GetDefaultPlayerLoop();

        public static PlayerLoopSystem GetCurrentPlayerLoop() => _current;

        public static void SetPlayerLoop(PlayerLoopSystem loop) => _current = loop;

        /// <summary>
        /// Unlike Unity, whose default loop holds many native systems with no managed
        /// updateDelegate, this stub builds a small tree whose leaf systems carry the engine's own
        /// work as updateDelegate, leaving updateFunction and loopConditionFunction zero, and it
        /// builds a new tree on every call.
        /// </summary>
        public static PlayerLoopSystem GetDefaultPlayerLoop() => new PlayerLoopSystem
        {
            subSystemList = new[]
            {
                System(typeof(UnityEngine.PlayerLoop.TimeUpdate)),
                System(typeof(UnityEngine.PlayerLoop.Initialization)),
                System(typeof(UnityEngine.PlayerLoop.EarlyUpdate),
                    System(typeof(UnityEngine.PlayerLoop.EarlyUpdate.UpdatePreloading), EngineLoop.RunScheduled)),
                System(typeof(UnityEngine.PlayerLoop.FixedUpdate),
                    System(typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunBehaviourFixedUpdate), EngineLoop.RunFixedUpdate)),
                System(typeof(UnityEngine.PlayerLoop.PreUpdate),
                    System(typeof(UnityEngine.PlayerLoop.PreUpdate.NewInputUpdate), InputSystem.InputAction.UpdateAll)),
                System(typeof(UnityEngine.PlayerLoop.Update),
                    System(typeof(UnityEngine.PlayerLoop.Update.ScriptRunBehaviourUpdate), EngineLoop.RunUpdate),
                    System(typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate), EngineLoop.RunCoroutines),
                    System(typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedTasks), UnitySynchronizationContext.ExecuteTasks)),
                System(typeof(UnityEngine.PlayerLoop.PreLateUpdate),
                    System(typeof(UnityEngine.PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate), EngineLoop.RunLateUpdate)),
                System(typeof(UnityEngine.PlayerLoop.PostLateUpdate),
                    System(typeof(UnityEngine.PlayerLoop.PostLateUpdate.PlayerSendFrameComplete), EngineLoop.RunEndOfFrame))
            }
        };

        private static PlayerLoopSystem System(Type type, params PlayerLoopSystem[] subSystems) =>
            new PlayerLoopSystem { type = type, subSystemList = subSystems };

        private static PlayerLoopSystem System(Type type, PlayerLoopSystem.UpdateFunction work) =>
            new PlayerLoopSystem { type = type, subSystemList = Array.Empty<PlayerLoopSystem>(), updateDelegate = work };
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct TimeUpdate
    {
    }

    public struct Initialization
    {
    }

    public struct EarlyUpdate
    {
        public struct UpdatePreloading
        {
        }
    }

    public struct FixedUpdate
    {
        public struct ScriptRunBehaviourFixedUpdate
        {
        }
    }

    public struct PreUpdate
    {
        public struct NewInputUpdate
        {
        }
    }

    public struct Update
    {
        public struct ScriptRunBehaviourUpdate
        {
        }

        public struct ScriptRunDelayedDynamicFrameRate
        {
        }

        public struct ScriptRunDelayedTasks
        {
        }
    }

    public struct PreLateUpdate
    {
        public struct ScriptRunBehaviourLateUpdate
        {
        }
    }

    public struct PostLateUpdate
    {
        public struct PlayerSendFrameComplete
        {
        }
    }
}
