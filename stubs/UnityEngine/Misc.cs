// Stand-in for the Unity engine API: random numbers, log types, gradients, immediate-mode GUI,
// serialization callbacks and assertions.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // Integer range: min inclusive, max exclusive (max if max <= min).
        public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : min; }

        // Float range: both ends inclusive.
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    // A gradient as a new one stands: white from end to end (the project sets no keys, and the
    // inspector-set ones are engine assets not held here).
    [Serializable]
    public class Gradient
    {
        public Color Evaluate(float time)
        {
            return Color.white;
        }
    }

    // Immediate-mode GUI: nothing is drawn and nothing is ever clicked.
    public static class GUI
    {
        public static bool Button(Rect position, string text) { return false; }
    }
}

namespace UnityEngine.Assertions
{
    // A failed assertion is logged as an error, as the engine does by default.
    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            if (!condition)
                Debug.LogError("Assertion failed. Value was False");
        }
    }
}
