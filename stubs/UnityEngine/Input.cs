// Stand-in for the Unity engine: Input, fed by the host's `key` and touch commands.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Menu = 319, Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        internal static readonly List<Touch> Touches = new List<Touch>();
        static readonly string[] _axes = { "Horizontal", "Vertical", "Mouse X", "Mouse Y", "Mouse ScrollWheel", "Fire1", "Fire2", "Fire3", "Jump", "Submit", "Cancel" };

        /// <summary>
        /// GetKeyDown reads the same set as GetKey here, so it stays true while the key is held; in
        /// Unity it is true only in the frame of the press.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }
        public static bool GetKey(KeyCode key) { return KeysDown.Contains(key); }
        /// <summary>
        /// Known names always give 0 here, unlike Unity, which returns the live axis value.
        /// </summary>
        public static float GetAxis(string axisName) { Check(axisName); return 0; }
        public static float GetAxisRaw(string axisName) { Check(axisName); return 0; }
        public static bool GetButton(string buttonName) { Check(buttonName); return false; }
        public static bool GetButtonDown(string buttonName) { Check(buttonName); return false; }
        public static bool GetButtonUp(string buttonName) { Check(buttonName); return false; }
        public static Touch[] touches { get { return Touches.ToArray(); } }
        public static Touch GetTouch(int index) { return Touches[index]; }
        public static DeviceOrientation deviceOrientation { get { return Screen.width > Screen.height ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait; } }

        static void Check(string name)
        {
            if (Array.IndexOf(_axes, name) < 0) throw new ArgumentException("Input Axis " + name + " is not setup.");
        }
    }
}
