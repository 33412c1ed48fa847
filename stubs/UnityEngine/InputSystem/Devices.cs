// Stand-in for the Input System's Mouse and Keyboard devices: plain state that the host or a test sets; the frame's
// input update (PreUpdate) reads it into the enabled InputActions and the legacy Input.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        private readonly bool[] _lastButtons = new bool[3];
        private readonly bool[] _pressedThisFrame = new bool[3];

        public static Mouse current { get; internal set; } = new Mouse();

        public Vector2 position;
        /// <summary>The wheel movement of one frame: the frame's input update reads it, then sets it back to zero.</summary>
        public Vector2 scroll;
        public bool leftButton;
        public bool rightButton;
        public bool middleButton;

        /// <summary>Button 0 is the left, 1 the right and 2 the middle button, as in the legacy Input.</summary>
        internal bool IsPressed(int button) => button == 0 ? leftButton : button == 1 ? rightButton : middleButton;

        internal bool WasPressedThisFrame(int button) => _pressedThisFrame[button];

        internal object Read(string control)
        {
            switch (control)
            {
                case "position":
                    return position;
                case "scroll":
                    return scroll;
                case "leftButton":
                    return leftButton ? 1f : 0f;
                case "rightButton":
                    return rightButton ? 1f : 0f;
                case "middleButton":
                    return middleButton ? 1f : 0f;
                default:
                    throw new ArgumentException($"No control '{control}' on <Mouse>");
            }
        }

        internal void EndFrameUpdate()
        {
            for (var button = 0; button < _lastButtons.Length; button++)
            {
                _pressedThisFrame[button] = IsPressed(button) && !_lastButtons[button];
                _lastButtons[button] = IsPressed(button);
            }
            scroll = Vector2.zero;
        }
    }

    public class Keyboard
    {
        private readonly HashSet<Key> _pressed = new HashSet<Key>();

        public static Keyboard current { get; internal set; } = new Keyboard();

        public bool this[Key key]
        {
            get => _pressed.Contains(key);
            set
            {
                if (value)
                    _pressed.Add(key);
                else
                    _pressed.Remove(key);
            }
        }

        /// <summary>The control name of a binding path is the key's name, e.g. "r" or "upArrow".</summary>
        internal object Read(string control) => this[Enum.Parse<Key>(control, true)] ? 1f : 0f;
    }

    /// <summary>The keys that the game's bindings and its legacy Input.GetKey calls name.</summary>
    public enum Key
    {
        B,
        R,
        X,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow
    }
}
