// Stand-in for UnityEngine.InputSystem.InputAction: an action bound to one control path such as "<Mouse>/leftButton",
// "<Mouse>/position", "<Mouse>/scroll" or "<Keyboard>/r". Once a frame (PreUpdate) every enabled action reads its
// control: a Button raises started and performed on press and canceled on release (with the interaction
// "Press(behavior=1)", started on press and performed on release); a Value raises performed when its value changes
// and canceled when it returns to zero.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button
    }

    public sealed class InputAction
    {
        private static readonly List<InputAction> _enabled = new List<InputAction>();

        private readonly Func<object> _read;
        private readonly bool _releaseOnly;
        private object _value;
        private bool _actuated;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null)
        {
            this.name = name;
            this.type = type;
            _releaseOnly = interactions == "Press(behavior=1)";
            var control = binding.Substring(binding.IndexOf('/') + 1);
            if (binding.StartsWith("<Mouse>"))
                _read = () => Mouse.current.Read(control);
            else
                _read = () => Keyboard.current.Read(control);
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled => _enabled.Contains(this);

        public void Enable()
        {
            if (enabled)
                return;
            _value = null;
            _actuated = false;
            _enabled.Add(this);
        }

        public void Disable() => _enabled.Remove(this);

        public TValue ReadValue<TValue>() where TValue : struct => _value == null ? default : (TValue)_value;

        /// <summary>The frame's input update (PreUpdate.NewInputUpdate): actions first, then the devices' frame state.</summary>
        internal static void UpdateAll()
        {
            foreach (var action in _enabled.ToArray())
                if (action.enabled)
                    action.Update();
            Mouse.current.EndFrameUpdate();
        }

        /// <summary>Disables every action and clears the devices, for EngineLoop.Reset.</summary>
        internal static void ResetAll()
        {
            _enabled.Clear();
            Mouse.current = new Mouse();
            Keyboard.current = new Keyboard();
        }

        private void Update()
        {
            var value = _read();
            var wasActuated = _actuated;
            var changed = !value.Equals(_value);
            _value = value;
            _actuated = value is float pressure ? pressure >= 0.5f : (Vector2)value != Vector2.zero;
            if (type == InputActionType.Button)
            {
                if (_actuated == wasActuated)
                    return;
                if (!_actuated)
                    Raise(_releaseOnly ? performed : canceled);
                else
                {
                    Raise(started);
                    if (!_releaseOnly)
                        Raise(performed);
                }
                return;
            }
            if (!changed)
                return;
            if (_actuated && !wasActuated)
                Raise(started);
            if (_actuated)
                Raise(performed);
            else if (wasActuated)
                Raise(canceled);
        }

        /// <summary>Calls each handler apart and logs what it throws, as the Input System does.</summary>
        private void Raise(Action<CallbackContext> handlers)
        {
            if (handlers == null)
                return;
            var context = new CallbackContext(_value);
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(context);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        public struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(object value)
            {
                _value = value;
            }

            public TValue ReadValue<TValue>() where TValue : struct => (TValue)_value;
        }
    }
}
