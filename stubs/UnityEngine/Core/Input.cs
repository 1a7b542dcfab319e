// Stand-in for UnityEngine.Input (keys, typed text, joystick names) fed by the host: plain code, not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static string _typed = "";
        private static string _pendingTyped = "";

        internal static string[] JoystickNames = Array.Empty<string>();

        public static string[] GetJoystickNames() => (string[])JoystickNames.Clone();

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        public static bool GetKey(KeyCode key) => Held.Contains(key) || Down.Contains(key);

        /// <summary>The letters typed during this frame.</summary>
        public static string inputString => _typed;

        /// <summary>
        /// This counts only keys and typed text; Unity's anyKeyDown is also true in the frame a
        /// mouse button is first pressed.
        /// </summary>
        public static bool anyKeyDown => Down.Count > 0 || _typed.Length > 0;

        internal static void Press(KeyCode key) => Down.Add(key);

        internal static void Hold(KeyCode key, bool held)
        {
            if (held)
            {
                Down.Add(key);
                Held.Add(key);
            }
            else
            {
                Held.Remove(key);
            }
        }

        internal static void Type(string text)
        {
            _pendingTyped += text;
            _typed = _pendingTyped;
        }

        internal static void EndFrame()
        {
            Down.Clear();
            _typed = "";
            _pendingTyped = "";
        }

        internal static void ResetAll()
        {
            EndFrame();
            Held.Clear();
            JoystickNames = Array.Empty<string>();
        }
    }
}
