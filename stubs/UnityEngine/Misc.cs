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

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Blends between its keys; a new gradient runs from white to white.
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Blend(colorKeys.Length, i => colorKeys[i].time, i => colorKeys[i].color, time, Color.white);
            float a = Blend(alphaKeys.Length, i => alphaKeys[i].time, i => new Color(0f, 0f, 0f, alphaKeys[i].alpha), time, Color.white).a;
            return new Color(c.r, c.g, c.b, a);
        }

        private static Color Blend(int n, Func<int, float> timeAt, Func<int, Color> valueAt, float t, Color fallback)
        {
            if (n == 0)
                return fallback;
            if (t <= timeAt(0))
                return valueAt(0);
            for (int i = 1; i < n; i++)
            {
                if (t <= timeAt(i))
                {
                    float span = timeAt(i) - timeAt(i - 1);
                    return Color.Lerp(valueAt(i - 1), valueAt(i), span > 0f ? (t - timeAt(i - 1)) / span : 1f);
                }
            }
            return valueAt(n - 1);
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
