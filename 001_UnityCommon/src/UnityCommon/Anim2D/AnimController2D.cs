namespace UnityCommon.Anim2D
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Plays one AnimData2D: keeps the time, evaluates every node's keyframes into nodeStates and
    /// has an AnimView2D turn them into a mesh. Sprite and control-point nodes come first in
    /// nodeStates, then the particle nodes from nodeStatesParticleOffset. Instances are pooled:
    /// get one with Create and Init it.
    /// </summary>
    public class AnimController2D
    {
        public delegate void OnUpdateHandler();

        /// <summary>
        /// Raised after every Update, once the mesh holds the new frame.
        /// </summary>
        public event OnUpdateHandler OnUpdate;

        public class Node
        {
            public float[] currentKeyFrameValue = new float[AnimData2DNode.ValueCount];
        }

        public Node[] nodeStates = new Node[0];
        public int nodeStatesParticleOffset;

        /// <summary>
        /// When set, positions are given relative to Baseline instead of the animation's origin.
        /// </summary>
        public bool bakedBaseline;

        public float TimeScale = 1f;

        /// <summary>
        /// Plays a looping animation once, stopping on its last frame.
        /// </summary>
        public bool ForceIgnoreLoop;

        private AnimView2D view;
        private float currentTime;

        private static List<AnimController2D> pool = new List<AnimController2D>();

        public AnimData2D AnimData { get; private set; }

        /// <summary>
        /// Bottom centre of the first frame's sprites, in world units from the animation's origin.
        /// </summary>
        public Vector2 Baseline { get; private set; }

        /// <summary>
        /// True once a non-looping run has reached EndTime.
        /// </summary>
        public bool IsAnimationDone { get; private set; }

        public float CurrentTime
        {
            get { return currentTime; }
            set
            {
                currentTime = value;
                IsAnimationDone = false;
            }
        }

        public MaterialProperties[] MaterialProperties
        {
            get { return view != null ? view.MaterialProperties : new MaterialProperties[0]; }
        }

        public Mesh Mesh
        {
            get { return view != null ? view.Mesh : null; }
        }

        public static AnimController2D Create()
        {
            if (pool.Count > 0)
            {
                AnimController2D controller = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
                return controller;
            }
            return new AnimController2D();
        }

        /// <summary>
        /// Releases the mesh and returns the controller to the pool.
        /// </summary>
        public void Destroy()
        {
            Kill();
            OnUpdate = null;
            bakedBaseline = false;
            TimeScale = 1f;
            ForceIgnoreLoop = false;
            pool.Add(this);
        }

        private void Kill()
        {
            if (view != null)
            {
                view.Destroy();
                view = null;
            }
            AnimData = null;
        }

        /// <summary>
        /// Starts data from its StartTime. An animation without sprite nodes gets no mesh.
        /// </summary>
        public void Init(AnimData2D data)
        {
            Kill();
            AnimData = data;
            data.InitCache();

            int nodeCount = data.Nodes.Length;
            int particleCount = data.ParticleNodes != null ? data.ParticleNodes.Length : 0;
            nodeStates = new Node[nodeCount + particleCount];
            for (int i = 0; i < nodeStates.Length; i++)
            {
                nodeStates[i] = new Node();
            }
            nodeStatesParticleOffset = nodeCount;

            CurrentTime = data.StartTime;
            Evaluate();

            bool hasSprites = false;
            for (int i = 0; i < nodeCount; i++)
            {
                hasSprites |= data.Nodes[i].NodeType == AnimData2DNode.Type.Sprite;
            }
            Baseline = Vector2.zero;
            if (hasSprites)
            {
                view = AnimView2D.Create();
                view.Init(this);
                Baseline = FindBaseline();
                view.PrepareForRender(this);
                view.UpdateMesh();
            }
        }

        /// <summary>
        /// Lays the first frame out with no baseline and takes the lowest vertex, centred on x.
        /// </summary>
        private Vector2 FindBaseline()
        {
            bool baked = bakedBaseline;
            bakedBaseline = false;
            view.PrepareForRender(this);
            bakedBaseline = baked;
            float bottom = float.MaxValue;
            for (int i = 0; i < view.verts.Length; i++)
            {
                bottom = Mathf.Min(bottom, view.verts[i].y);
            }
            return new Vector2(0f, view.verts.Length > 0 ? bottom : 0f);
        }

        /// <summary>
        /// Advances the time by deltaTime times TimeScale, wrapping a looping animation and holding
        /// the last frame of any other, then rebuilds the frame.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (AnimData == null)
            {
                return;
            }
            currentTime += deltaTime * TimeScale;
            float start = AnimData.StartTime;
            float end = AnimData.EndTime;
            if (currentTime > end)
            {
                if (AnimData.Looping && !ForceIgnoreLoop && end > start)
                {
                    currentTime = start + (currentTime - start) % (end - start);
                }
                else
                {
                    currentTime = end;
                    IsAnimationDone = true;
                }
            }
            else if (currentTime < start)
            {
                currentTime = start;
            }

            Evaluate();
            if (view != null)
            {
                view.PrepareForRender(this);
                view.UpdateMesh();
            }
            if (OnUpdate != null)
            {
                OnUpdate();
            }
        }

        private void Evaluate()
        {
            for (int i = 0; i < nodeStatesParticleOffset; i++)
            {
                AnimData.Nodes[i].Evaluate(currentTime, nodeStates[i].currentKeyFrameValue);
            }
            for (int i = nodeStatesParticleOffset; i < nodeStates.Length; i++)
            {
                AnimData.ParticleNodes[i - nodeStatesParticleOffset].Evaluate(currentTime, nodeStates[i].currentKeyFrameValue);
            }
        }

        /// <summary>
        /// Index of the first node with this name, or -1.
        /// </summary>
        public int FindNodeIDByName(string name)
        {
            if (AnimData == null)
            {
                return -1;
            }
            for (int i = 0; i < AnimData.Nodes.Length; i++)
            {
                if (AnimData.Nodes[i].Name == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The node's position on the current frame in world units (50 animation units to one),
        /// relative to the baseline when it is baked; z is zOffset.
        /// </summary>
        public Vector3 GetNodePosition(int nodeid, float zOffset = 0f)
        {
            // A node FindNodeIDByName did not find (-1) sits at the origin; callers pass it unchecked.
            if (nodeid < 0 || nodeid >= nodeStates.Length)
                return new Vector3(0f, 0f, zOffset);
            float[] values = nodeStates[nodeid].currentKeyFrameValue;
            float x = values[0] * 0.02f - (bakedBaseline ? Baseline.x : 0f);
            float y = values[1] * 0.02f - (bakedBaseline ? Baseline.y : 0f);
            return new Vector3(x, y, zOffset);
        }

        public Vector3 GetNodeScale(int nodeid)
        {
            float[] values = nodeStates[nodeid].currentKeyFrameValue;
            return new Vector3(values[3], values[4], 1f);
        }

        /// <summary>
        /// Index into AnimData2D.Images of the image a sprite node shows on the current frame.
        /// </summary>
        public int getSpriteForNode(int nodeid)
        {
            int[] images = AnimData.Nodes[nodeid].ImageIndexLocal2Global;
            float local = nodeStates[nodeid].currentKeyFrameValue[10];
            return images[Mathf.Clamp((int)(local + 0.5f), 0, images.Length - 1)];
        }
    }
}
