// Stand-in for UnityEngine.Events.UnityEvent: listeners added and removed by delegate equality, called by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        protected readonly List<TAction> Listeners = new List<TAction>();

        public void AddListener(TAction call) => Listeners.Add(call);
        /// <summary>
        /// List.Remove takes out only the first equal delegate, so a listener added twice still
        /// runs once, whereas Unity's RemoveListener removes every matching runtime listener.
        /// </summary>
        public void RemoveListener(TAction call) => Listeners.Remove(call);
        public void RemoveAllListeners() => Listeners.Clear();
    }

    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (var listener in Listeners.ToArray())
                listener();
        }
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (var listener in Listeners.ToArray())
                listener(arg0);
        }
    }

    public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var listener in Listeners.ToArray())
                listener(arg0, arg1);
        }
    }

    public class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var listener in Listeners.ToArray())
                listener(arg0, arg1, arg2);
        }
    }

    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase<UnityAction<T0, T1, T2, T3>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (var listener in Listeners.ToArray())
                listener(arg0, arg1, arg2, arg3);
        }
    }
}
