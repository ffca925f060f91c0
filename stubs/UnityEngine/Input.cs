// Stand-in for the Unity engine: Input, fed by the host console (key presses and mouse swipes, one frame each).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27 }
    public enum TouchPhase { Began, Ended }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        sealed class Frame { public KeyCode key; public bool mouseDown, mouseUp; public Vector2 mouse; }
        static readonly Queue<Frame> s_queue = new Queue<Frame>();
        static Frame s_current = new Frame();

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition => s_current.mouse;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && s_current.key == key;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_current.mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_current.mouseUp;

        /// <summary>The key is down for the next frame.</summary>
        public static void PressKey(KeyCode key) => s_queue.Enqueue(new Frame { key = key, mouse = s_current.mouse });

        /// <summary>A mouse drag: button down at 'from' in one frame, up at 'to' in the next.</summary>
        public static void Swipe(Vector2 from, Vector2 to)
        {
            s_queue.Enqueue(new Frame { mouseDown = true, mouse = from });
            s_queue.Enqueue(new Frame { mouseUp = true, mouse = to });
        }

        internal static void BeginFrame() { if (s_queue.Count > 0) s_current = s_queue.Dequeue(); }
        internal static void EndFrame() => s_current = new Frame { mouse = s_current.mouse };
        internal static void Clear() { s_queue.Clear(); s_current = new Frame(); }
    }
}
