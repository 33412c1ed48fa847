// Stand-in for UnityEngine.Input (the legacy input manager) and KeyCode: it reads the Mouse and Keyboard state of the
// Input System stand-in.
using System;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => Mouse.current.position;

        public static bool GetKey(KeyCode key) => Keyboard.current[Enum.Parse<Key>(key.ToString())];

        /// <summary>True during the frame whose input update first saw the button down.</summary>
        public static bool GetMouseButtonDown(int button) => Mouse.current.WasPressedThisFrame(button);
    }

    /// <summary>The keys that the game names, with Unity's values; each has a Key of the same name.</summary>
    public enum KeyCode
    {
        B = 98,
        R = 114,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }
}
