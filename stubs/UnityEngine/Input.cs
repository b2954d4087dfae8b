// Stand-in for the Unity engine API: input, a fixed 1280x720 screen, and the device description.
// Input has no keys and one finger, which is also the mouse's left button: Input.SetTouch(position)
// puts the finger on the screen at that point (or moves it there), SetTouch(null) lifts it. The
// frame loop takes the finger's state at the start of each frame, as the engine samples input,
// and reports it as the engine does: a touch Began on the first frame down, then Moved or
// Stationary, and Ended on the frame after it is lifted (mouse: GetMouseButtonDown, GetMouseButton,
// GetMouseButtonUp on the same frames; mousePosition the finger's last point).
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // The finger as the test sets it, and as the current and previous frames saw it.
        static Vector2? finger, current, previous;
        static Vector2 last;

        public static void SetTouch(Vector2? position)
        {
            finger = position;
        }

        // Called by the frame loop at the start of each frame; Reset lifts the finger.
        internal static void NextFrame()
        {
            previous = current;
            current = finger;
            if (current != null)
                last = current.Value;
        }

        internal static void Reset()
        {
            finger = current = previous = null;
            last = Vector2.zero;
        }

        public static Vector3 mousePosition { get { return new Vector3(last.x, last.y, 0f); } }
        public static int touchCount { get { return touches.Length; } }
        public static Touch[] touches
        {
            get
            {
                if (current == null && previous == null)
                    return new Touch[0];
                TouchPhase phase = current == null ? TouchPhase.Ended : previous == null ? TouchPhase.Began : current == previous ? TouchPhase.Stationary : TouchPhase.Moved;
                return new[] { new Touch { fingerId = 0, position = last, phase = phase } };
            }
        }
        public static bool GetMouseButton(int button) { return button == 0 && current != null; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && current != null && previous == null; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && current == null && previous != null; }
        public static float GetAxis(string axisName) { return 0f; }
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    // The on-screen keyboard; there is none here.
    public class TouchScreenKeyboard
    {
        public static bool visible { get { return false; } }
    }

    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static float dpi { get { return 96f; } }
        public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }
    }

    public static class SystemInfo
    {
        private static string uniqueId;

        public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " " + Environment.MachineName; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        // A stable id for this machine and user.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueId == null)
                {
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    uniqueId = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return uniqueId;
            }
        }
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown
    }
}
