namespace UnityCommon.Anim2D
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Render state of one sprite node inside an AnimView2D: its quad, the image it shows and its
    /// material. Instances are pooled.
    /// </summary>
    public class Anim2DSprite
    {
        public int nodeIdx;
        public int depth;
        public MaterialProperties materialProperties;

        /// <summary>
        /// Global image shown; -1 until the first PrepareForRender picks one.
        /// </summary>
        public int imageIndex = -1;
        public float u1, u2, v1, v2;
        public float packingOffsetX, packingOffsetY;

        /// <summary>
        /// Quad corners before the node transform: top-left, top-right, bottom-left, bottom-right.
        /// </summary>
        public Vector3[] RawVertices = new Vector3[4];

        private static List<Anim2DSprite> pool = new List<Anim2DSprite>();

        public static Anim2DSprite Create()
        {
            if (pool.Count > 0)
            {
                Anim2DSprite sprite = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
                return sprite;
            }
            return new Anim2DSprite();
        }

        /// <summary>
        /// Resets the sprite and returns it to the pool.
        /// </summary>
        public void Destroy()
        {
            nodeIdx = 0;
            depth = 0;
            materialProperties = new MaterialProperties();
            imageIndex = -1;
            pool.Add(this);
        }

        /// <summary>
        /// Sets the quad to w by h either side of the node's origin.
        /// </summary>
        public void setVertexData(float w, float h)
        {
            RawVertices[0] = new Vector3(-w, h, 0f);
            RawVertices[1] = new Vector3(w, h, 0f);
            RawVertices[2] = new Vector3(-w, -h, 0f);
            RawVertices[3] = new Vector3(w, -h, 0f);
        }
    }
}
