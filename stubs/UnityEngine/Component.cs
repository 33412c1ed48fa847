// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: Unity's messages (Awake, OnEnable, Start, Update,
// LateUpdate, FixedUpdate, OnDisable, OnDestroy) are found by name and sent by the EngineLoop; coroutines run on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject Owner;
        private bool _awake;
        private bool _enableSent;

        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;

        public bool CompareTag(string value) => Owner.CompareTag(value);
        public T GetComponent<T>() => Owner.GetComponent<T>();
        public Component GetComponent(Type type) => Owner.GetComponent(type);
        public T[] GetComponents<T>() => Owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => Owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Owner.GetComponentsInChildren<T>(includeInactive);

        /// <summary>
        /// This walks up through inactive objects too; Unity's GetComponentInParent without
        /// includeInactive returns only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var current = transform; current != null; current = current.parent)
            {
                var found = current.gameObject.Components.OfType<T>().FirstOrDefault();
                if (found != null)
                    return found;
            }
            return default;
        }

        internal virtual bool IsEnabled => true;

        /// <summary>Sends Awake once, then OnEnable or OnDisable when the enabled state in the hierarchy changes.</summary>
        internal void HierarchyActivationChanged(bool active)
        {
            if (IsDestroyed)
                return;
            if (active && !_awake)
            {
                _awake = true;
                Send("Awake");
            }
            var enable = active && IsEnabled;
            if (enable == _enableSent || !_awake)
                return;
            _enableSent = enable;
            if (enable && this is MonoBehaviour)
                EngineLoop.AddBehaviour(this);
            Send(enable ? "OnEnable" : "OnDisable");
        }

        internal bool Running => _enableSent && !IsDestroyed;
        internal bool Started;

        internal void Send(string message) => EngineLoop.Send(this, message);

        internal override void DestroyNow()
        {
            if (IsDestroyed)
                return;
            if (_enableSent)
            {
                _enableSent = false;
                Send("OnDisable");
            }
            if (_awake)
                Send("OnDestroy");
            if (!(this is Transform))
                Owner.Components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                HierarchyActivationChanged(gameObject.activeInHierarchy);
            }
        }

        public bool isActiveAndEnabled => Running;

        internal override bool IsEnabled => _enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Routines = new Stack<IEnumerator>();
        internal object Waiting;
        internal float ResumeTime;
        internal int YieldFrame;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routines.Push(routine);
        }

        internal void Stop() => Done = true;

        /// <summary>Runs the routine until its next yield and records what it waits for.</summary>
        internal void Advance()
        {
            while (!Done)
            {
                var routine = Routines.Peek();
                if (!routine.MoveNext())
                {
                    Routines.Pop();
                    Done = Routines.Count == 0;
                    continue;
                }
                Waiting = routine.Current;
                YieldFrame = Time.frameCount;
                if (Waiting is IEnumerator nested)
                {
                    Routines.Push(nested);
                    continue;
                }
                if (Waiting is WaitForSeconds wait)
                    ResumeTime = Time.time + wait.Seconds;
                return;
            }
        }
    }
}
