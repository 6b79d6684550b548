// Stand-in for Unity's input (not Unity's code): the host holds and releases keys and buttons, moves the mouse and
// scrolls; a key is "down" in the first frame after it was pressed.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Period = 46,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304, LeftControl = 306,
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>();
        static HashSet<string> pressed = new HashSet<string>();
        static HashSet<string> down = new HashSet<string>();
        static float scrollThisFrame;

        public static Vector3 mousePosition { get; set; }
        public static string inputString { get; set; } = "";
        // Host side: the wheel's movement in the next frame.
        public static float scroll { get; set; }

        public static void HoldKey(string key) { if (held.Add(key)) pressed.Add(key); }
        public static void ReleaseKey(string key) { held.Remove(key); }
        public static void HoldMouseButton(int button) { HoldKey("mouse " + button); }
        public static void ReleaseMouseButton(int button) { held.Remove("mouse " + button); }

        /// <summary>
        /// Unknown key names give false in GetKey and GetKeyDown in this stub, unlike Unity, which
        /// throws an ArgumentException for a key name it does not know.
        /// </summary>
        public static bool GetKey(string name) { return held.Contains(name); }
        public static bool GetKeyDown(string name) { return down.Contains(name); }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(Name(key)); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown("mouse " + button); }

        public static float GetAxis(string axisName)
        {
            // Every axis other than the scroll wheel reads 0 here, including undefined axis names,
            // for which Unity throws an ArgumentException instead.
            return axisName == "Mouse ScrollWheel" ? scrollThisFrame : 0;
        }

        static string Name(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Tab: return "tab";
                case KeyCode.Return: return "return";
                case KeyCode.Escape: return "escape";
                case KeyCode.Space: return "space";
                case KeyCode.Comma: return ",";
                case KeyCode.Period: return ".";
                case KeyCode.BackQuote: return "`";
                case KeyCode.UpArrow: return "up";
                case KeyCode.DownArrow: return "down";
                case KeyCode.RightArrow: return "right";
                case KeyCode.LeftArrow: return "left";
                case KeyCode.LeftShift: return "left shift";
                case KeyCode.LeftControl: return "left ctrl";
            }
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return ((int)(key - KeyCode.Alpha0)).ToString();
            return key.ToString().ToLowerInvariant();
        }

        internal static void BeginFrame()
        {
            down = pressed;
            pressed = new HashSet<string>();
            scrollThisFrame = scroll;
        }

        internal static void EndFrame()
        {
            scroll = 0;
            inputString = "";
        }

        internal static void Clear()
        {
            held.Clear();
            pressed.Clear();
            down.Clear();
            scroll = scrollThisFrame = 0;
            inputString = "";
            mousePosition = Vector3.zero;
        }
    }
}
