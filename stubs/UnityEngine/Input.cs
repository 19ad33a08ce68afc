// Stand-in for UnityEngine.Input and KeyCode. No device here: the player (or a test) sets the mouse
// and presses keys through the stand-in's setters; Engine.Step ends the frame.
using System.Collections.Generic;
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Escape = 27, P = 112, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public static class Input
    {
        static bool held, heldBefore;   // the left button
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        /// <summary>Pointer position in pixels, origin at the bottom left of the screen.</summary>
        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int button) { return button == 0 && held; }
        /// <summary>True in the first frame the button is held.</summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && held && !heldBefore; }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }

        // ---- the stand-in's setters ----
        /// <summary>Moves the pointer (pixels) and holds or releases the left button.</summary>
        public static void SetMouse(Vector3 position, bool buttonHeld)
        {
            mousePosition = position;
            held = buttonHeld;
        }
        /// <summary>Presses the key for the next frame only.</summary>
        public static void PressKey(KeyCode key) { pressed.Add(key); }

        internal static void EndFrame()
        {
            heldBefore = held;
            pressed.Clear();
        }

        internal static void Reset()
        {
            held = heldBefore = false;
            pressed.Clear(); mousePosition = Vector3.zero;
        }
    }
}
