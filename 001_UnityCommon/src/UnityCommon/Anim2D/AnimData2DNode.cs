namespace UnityCommon.Anim2D
{
    using System;
    using UnityEngine;

    /// <summary>
    /// One node of an exported 2D animation: a sprite, a named control point or a particle emitter,
    /// animated by keyframes. Every keyframe holds ValueCount channels, in this order: x, y, z,
    /// scale x, scale y, rotation (radians), red, green, blue (0 to 1), alpha (0 to 100), local
    /// image index, flip x, flip y.
    /// </summary>
    [Serializable]
    public class AnimData2DNode
    {
        public const int ValueCount = 13;

        public enum Type
        {
            Sprite,
            ControlPoint,
            Particle
        }

        public string Name;
        public Type NodeType;

        /// <summary>
        /// The node's pivot, subtracted from its keyframed position; z biases its draw depth.
        /// </summary>
        public Vector3 OffsetPos;

        public Shader RenderTypeShader;

        /// <summary>
        /// Scale the images were exported at; rendering cancels it out.
        /// </summary>
        public float ImageScale = 1f;

        /// <summary>
        /// Maps the node's own image numbers (the image channel) to indices into AnimData2D.Images.
        /// </summary>
        public int[] ImageIndexLocal2Global = new int[0];

        public GameObject ParticleSystemPrefab;

        /// <summary>
        /// Sorted by Time.
        /// </summary>
        public KeyFrame[] KeyFrames = new KeyFrame[0];

        [Serializable]
        public class KeyFrame
        {
            public float Time;
            public float[] Values = new float[ValueCount];
        }

        /// <summary>
        /// Channel values when a node has no keyframes: in place, unscaled, opaque white, first
        /// image, not flipped.
        /// </summary>
        public static readonly float[] DefaultValues = { 0f, 0f, 0f, 1f, 1f, 0f, 1f, 1f, 1f, 100f, 0f, 0f, 0f };

        /// <summary>
        /// Writes the channel values at time into values, interpolating linearly between the
        /// keyframes around it and holding the first or last keyframe outside them.
        /// </summary>
        public void Evaluate(float time, float[] values)
        {
            if (KeyFrames == null || KeyFrames.Length == 0)
            {
                Array.Copy(DefaultValues, values, ValueCount);
                return;
            }
            int next = 0;
            while (next < KeyFrames.Length && KeyFrames[next].Time <= time)
            {
                next++;
            }
            if (next == 0 || next == KeyFrames.Length)
            {
                Array.Copy(KeyFrames[next == 0 ? 0 : next - 1].Values, values, ValueCount);
                return;
            }
            KeyFrame a = KeyFrames[next - 1];
            KeyFrame b = KeyFrames[next];
            float t = (time - a.Time) / (b.Time - a.Time);
            for (int i = 0; i < ValueCount; i++)
            {
                values[i] = a.Values[i] + (b.Values[i] - a.Values[i]) * t;
            }
        }
    }
}
