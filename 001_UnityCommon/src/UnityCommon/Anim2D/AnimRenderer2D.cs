/*
 * Draws an AnimData2D on a GameObject by taking the mesh produced by an AnimController2D and
 * placing it in a MeshFilter, with materials built from the controller's material properties and
 * the tint colour. The controller is either acquired from the shared AnimController2DCache, and
 * released again on cleanup, or supplied by the caller and updated here every LateUpdate. Each
 * controller update swaps in the new mesh and moves, tints and starts or stops the particle
 * systems spawned for the data's particle nodes. The component also registers a pick id and colour
 * with SelectPerPixelManager, so a per-pixel picking pass can identify it. Changing the data, the
 * tint or the properties tears everything down through Kill and rebuilds it through Initialize.
 */
namespace UnityCommon.Anim2D
{
    using System;
    using System.Collections.Generic;
    using UnityCommon;
    using UnityCommon.PolyManager2D;
    using UnityEngine;
    using UnityEngine.Rendering;

    [ExecuteInEditMode, AdvancedInspector.AdvancedInspector(true, true)]
    public class AnimRenderer2D : MonoBehaviour
    {
        /// <summary>
        /// Zero means no id is held. Initialize takes an id and Cleanup releases it and resets this
        /// to 0.
        /// </summary>
        [AdvancedInspector.Inspect]
        private uint pickId;
        [HideInInspector, SerializeField]
        private string _sortingLayerName = "Default";
        [HideInInspector, SerializeField]
        private int _sortingLayerOrder;
        private MaterialPropertyBlock materialPropertyBlock;
        private bool paused;
        public AnimController2D AnimController;
        /// <summary>
        /// Non-null only when the controller came from AnimController2DCache. LateUpdate and
        /// Cleanup use this to tell a shared controller from a supplied one.
        /// </summary>
        private AnimController2DCache.Item cachedController;
        public AnimData2D AnimData;
        private AnimData2DProperties _animProperties;
        public bool BakedBaseline;
        private bool _flipped;
        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        private List<ParticleNodeView> NodeParticles;
        public int RenderQueue;
        /// <summary>
        /// Stored by SetAnimData; -999999 is the DEFAULT_START_TIME default.
        /// </summary>
        public float StartTime = -999999f;
        [HideInInspector]
        public const float DEFAULT_START_TIME = -999999f;
        /// <summary>
        /// When true, Initialize turns the transform to GlobalDirUp and to GlobalDirForward,
        /// reversed when flipped.
        /// </summary>
        private bool faceCamera = true;
        [SerializeField]
        protected Color tintColor = Color.white;

        public event OnAnimChangeHandler OnBeforeAnimChange;
        public event OnAnimChangeHandler OnAfterAnimChange;

        private void BuildParticles(AnimData2D animdata)
        {
            // This list is built in ParticleNodes order and skips entries with no prefab, so each
            // view records its node index for UpdateParticles to find its node state.
            if (Application.isPlaying && (animdata.ParticleNodes.Length > 0))
            {
                this.NodeParticles = new List<ParticleNodeView>();
                for (int i = 0; i < animdata.ParticleNodes.Length; i++)
                {
                    AnimData2DNode node = animdata.ParticleNodes[i];
                    if (node.ParticleSystemPrefab != null)
                    {
                        ParticleNodeView item = new ParticleNodeView();
                        item.nodeIndex = i;
                        // The instance is parented to this transform and reset to an identity
                        // local transform. The prefab's own rotation, read just before, is kept in
                        // the view so UpdateParticles can add the animated Z rotation to it.
                        GameObject obj3 = UnityEngine.Object.Instantiate<GameObject>(node.ParticleSystemPrefab);
                        obj3.hideFlags = HideFlags.DontSave;
                        Quaternion rotation = node.ParticleSystemPrefab.transform.rotation;
                        obj3.transform.parent = base.transform;
                        obj3.transform.localPosition = Vector3.zero;
                        obj3.transform.localRotation = Quaternion.identity;
                        obj3.transform.localScale = Vector3.one;
                        ParticleSystem component = obj3.GetComponent<ParticleSystem>();
                        // Shadows, light probes and reflection probes are turned off, and the
                        // sorting matches the mesh renderer's, so particles sort with the sprite.
                        if (component)
                        {
                            foreach (ParticleSystemRenderer renderer in component.GetComponentsInChildren<ParticleSystemRenderer>(true))
                            {
                                renderer.receiveShadows = false;
                                renderer.useLightProbes = false;
                                renderer.shadowCastingMode = ShadowCastingMode.Off;
                                renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
                                renderer.sortingLayerName = this.SortingLayerName;
                                renderer.sortingOrder = this.SortingLayerOrder;
                            }
                            // The prefab's emission rate and start colour become base values that
                            // UpdateParticles multiplies by the animated values every update.
                            item.initialEmissionRate = component.emissionRate;
                            item.initialStartColor = component.startColor;
                            item.InitialRotationX = rotation.eulerAngles.x;
                            item.InitialRotationY = rotation.eulerAngles.y;
                            item.InitialRotationZ = rotation.eulerAngles.z;
                            component.Stop(true);
                        }
                        // Systems start stopped and inactive; UpdateParticles activates and plays
                        // one once its animated emission goes above 0.0001.
                        obj3.SetActive(false);
                        item.ps = component;
                        item.pscale = obj3.GetComponent<ParticleScaling>();
                        item.go = obj3;
                        this.NodeParticles.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes what Initialize set up but leaves the particle objects alive, so a disable
        /// followed by an enable reuses them. Only Kill also destroys them.
        /// </summary>
        private void Cleanup()
        {
            if (this.AnimController != null)
            {
                this.AnimController.OnUpdate -= new AnimController2D.OnUpdateHandler(this.OnAnimControllerUpdate);
            }
            if (this.meshRenderer != null)
            {
                Material[] sharedMaterials = this.meshRenderer.sharedMaterials;
                if (sharedMaterials != null)
                {
                    for (int i = 0; i < sharedMaterials.Length; i++)
                    {
                        // Every shared material is handed back to Anim2DMaterialCache before the
                        // renderer's list is emptied, so none of them is returned twice.
                        Anim2DMaterialCache.ReturnMaterial(sharedMaterials[i], true);
                    }
                }
                this.meshRenderer.sharedMaterials = new Material[0];
            }
            if (this.cachedController != null)
            {
                // A cached controller is released only while the cache singleton still exists. The
                // reference is cleared either way.
                if (Singleton.SingletonBehaviour<AnimController2DCache>.Instance)
                {
                    Singleton.SingletonBehaviour<AnimController2DCache>.Instance.Release(this.cachedController);
                }
                this.cachedController = null;
            }
            // Clearing this makes the next Initialize acquire a controller from the cache, unless
            // a caller assigns one first, as SetAnimData and the TintColor setter do.
            this.AnimController = null;
            if (SelectPerPixelManager.Exists)
            {
                SelectPerPixelManager.Instance.OnPickRenderStart -= new SelectPerPixelManager.OnPickRenderStartHandler(this.OnPickRenderStart);
                SelectPerPixelManager.Instance.OnPickRenderEnd -= new SelectPerPixelManager.OnPickRenderEndHandler(this.OnPickRenderEnd);
            }
            if (this.pickId != 0)
            {
                PickIDGenerator.ReleaseID(this.pickId);
                this.pickId = 0;
            }
        }

        public void ForceRefreshEverything()
        {
            if (this.AnimController != null)
            {
                // Advances the controller by a tiny step of 0.001, which LateUpdate otherwise does
                // with Time.deltaTime.
                this.AnimController.Update(0.001f);
            }
        }

        public Vector3 GetNodeLocalPosition(int nodeid, float zOffset)
        {
            return this.AnimController.GetNodePosition(nodeid, zOffset);
        }

        public Vector3 GetNodeLocalScale(int nodeid)
        {
            return this.AnimController.GetNodeScale(nodeid);
        }

        public Vector3 GetNodeWorldPosition(int nodeid)
        {
            // Z is dropped, and x and y are laid along the global right and up directions from
            // this transform's position; the transform's rotation and scale are not applied. Node
            // (2, 3) at position P gives P + 2 * GlobalDirRight + 3 * GlobalDirUp.
            Vector2 vector = (Vector2) this.AnimController.GetNodePosition(nodeid, 0f);
            return (((base.transform.position + (Anim2DConstants.GlobalDirRight * vector.x)) + (Anim2DConstants.GlobalDirUp * vector.y)));
        }

        private void Initialize()
        {
            // Renderers added here get shadows and probes turned off; an existing MeshRenderer
            // keeps its settings apart from sorting.
            this.meshRenderer = base.GetComponent<MeshRenderer>();
            if (this.meshRenderer == null)
            {
                this.meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
                this.meshRenderer.receiveShadows = false;
                this.meshRenderer.useLightProbes = false;
                this.meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                this.meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            }
            this.meshRenderer.sortingLayerName = this.SortingLayerName;
            this.meshRenderer.sortingOrder = this.SortingLayerOrder;
            this.meshFilter = base.GetComponent<MeshFilter>();
            if (this.meshFilter == null)
            {
                this.meshFilter = base.gameObject.AddComponent<MeshFilter>();
            }
            // Without AnimData there is no controller, no materials and no pick id, so pickId
            // stays 0.
            if (this.AnimData)
            {
                this.SetupController();
                MaterialProperties[] materialProperties = this.AnimController.MaterialProperties;
                Material[] materialArray2 = new Material[materialProperties.Length];
                // One material per controller material slot, each carrying this renderer's tint
                // colour and render queue.
                for (int i = 0; i < materialProperties.Length; i++)
                {
                    MaterialProperties properties = materialProperties[i];
                    properties.color = this.TintColor;
                    properties.renderQueue = this.RenderQueue;
                    materialArray2[i] = Anim2DMaterialCache.CreateMaterial(properties, false);
                }
                this.meshRenderer.sharedMaterials = materialArray2;
                this.materialPropertyBlock = new MaterialPropertyBlock();
                this.pickId = PickIDGenerator.GenerateIDForGameObject(base.gameObject);
                byte num;
                byte num2;
                byte num3;
                // The pick id is split into three bytes, and each is scaled by 1/255 into a colour
                // channel. For example, bytes (255, 0, 128) give (1, 0, 0.502).
                PickIDGenerator.renderid_2_color(this.pickId, out num, out num2, out num3);
                Color color = new Color(((float) num) / 255f, ((float) num2) / 255f, ((float) num3) / 255f, 1f);
                this.materialPropertyBlock.SetColor("_PickColor", color);
                SelectPerPixelManager.Instance.OnPickRenderStart += new SelectPerPixelManager.OnPickRenderStartHandler(this.OnPickRenderStart);
                SelectPerPixelManager.Instance.OnPickRenderEnd += new SelectPerPixelManager.OnPickRenderEndHandler(this.OnPickRenderEnd);
                if (this.faceCamera)
                {
                    base.transform.up = Anim2DConstants.GlobalDirUp;
                    base.transform.forward = Anim2DConstants.GlobalDirForward * (this._flipped ? -1 : 1);
                }
                // Particles survive Cleanup, so after a disable and enable they are reused rather
                // than spawned again.
                if (this.NodeParticles == null)
                {
                    this.BuildParticles(this.AnimData);
                }
                // Called directly so the current mesh and particle state apply at once instead of
                // waiting for the controller's next update.
                this.OnAnimControllerUpdate();
            }
        }

        private void Kill()
        {
            this.Cleanup();
            this.KillParticles();
        }

        private void KillParticles()
        {
            if (this.NodeParticles != null)
            {
                for (int i = 0; i < this.NodeParticles.Count; i++)
                {
                    if (Application.isEditor)
                    {
                        // DestroyImmediate in the editor and Destroy at runtime.
                        UnityEngine.Object.DestroyImmediate(this.NodeParticles[i].go);
                    }
                    else
                    {
                        UnityEngine.Object.Destroy(this.NodeParticles[i].go);
                    }
                }
                this.NodeParticles.Clear();
                this.NodeParticles = null;
            }
        }

        private void LateUpdate()
        {
            // Only a controller that was not acquired from the cache is advanced here.
            if (object.ReferenceEquals(this.cachedController, null) && (!object.ReferenceEquals(this.AnimController, null)))
            {
                this.AnimController.Update(Time.deltaTime);
            }
        }

        private void OnAnimControllerUpdate()
        {
            // Subscribed to the controller's OnUpdate in SetupController, so the filter always
            // shows the controller's latest mesh.
            this.meshFilter.sharedMesh = this.AnimController.Mesh;
            if (this.NodeParticles != null)
            {
                this.UpdateParticles();
            }
        }

        private void OnApplicationQuit()
        {
            // Only drops references and destroys particles; it makes no calls into the cache,
            // material cache or pick managers.
            if (this.AnimController != null)
            {
                this.AnimController.OnUpdate -= new AnimController2D.OnUpdateHandler(this.OnAnimControllerUpdate);
            }
            if (this.cachedController != null)
            {
                this.cachedController = null;
            }
            this.AnimController = null;
            this.KillParticles();
        }

        public void OnDestroy()
        {
            this.Kill();
        }

        private void OnDisable()
        {
            this.Cleanup();
        }

        private void OnEnable()
        {
            // Despite ExecuteInEditMode, nothing is set up outside play mode.
            if (Application.isPlaying)
            {
                this.Initialize();
            }
        }

        /// <summary>
        /// The property block is applied only while a pick render is under way, so the _PickColor
        /// override never affects normal rendering.
        /// </summary>
        private void OnPickRenderEnd()
        {
            this.meshRenderer.SetPropertyBlock(null);
        }

        private void OnPickRenderStart()
        {
            this.meshRenderer.SetPropertyBlock(this.materialPropertyBlock);
        }

        /// <summary>
        /// Tells OnBeforeAnimChange listeners, tears everything down and rebuilds it, then reports the
        /// previous and new data to OnAfterAnimChange listeners.
        /// </summary>
        public void SetAnimData(AnimData2D data, float starttime = -999999f, AnimController2D controller = null, AnimData2DProperties properties = null)
        {
            AnimData2D oldanimdata = this.AnimData;
            if (this.OnBeforeAnimChange != null)
            {
                this.OnBeforeAnimChange(this, oldanimdata, data);
            }
            // Killing before assigning the new fields lets Cleanup release the old controller and
            // materials and destroy the old particles, so Initialize rebuilds them for the new
            // data.
            this.Kill();
            this.AnimData = data;
            this.StartTime = starttime;
            this.AnimController = controller;
            this._animProperties = properties;
            this.Initialize();
            if (this.OnAfterAnimChange != null)
            {
                this.OnAfterAnimChange(this, oldanimdata, this.AnimData);
            }
        }

        /// <summary>
        /// With no controller, one is acquired from the cache, keyed by the data and the
        /// properties. A supplied controller is reinitialized with this renderer's data instead.
        /// </summary>
        private void SetupController()
        {
            if (this.AnimController == null)
            {
                if (this.BakedBaseline)
                {
					// Initialize runs on a fresh component or after Cleanup, so cachedController
					// is null here and this setter call does not trigger a rebuild.
					if(animProperties == null)
					{ 
						animProperties = new AnimData2DProperties();
					}
					
					animProperties.bakedBaseline = this.BakedBaseline;
                }
                this.cachedController = Singleton.SingletonBehaviour<AnimController2DCache>.Instance.Acquire(this.AnimData, animProperties);
                this.AnimController = this.cachedController.controller;
            }
            else
            {
                this.AnimController.Init(this.AnimData);
            }
            // Removing the handler before adding it keeps a reused controller from calling
            // OnAnimControllerUpdate twice.
            this.AnimController.OnUpdate -= new AnimController2D.OnUpdateHandler(this.OnAnimControllerUpdate);
            this.AnimController.OnUpdate += new AnimController2D.OnUpdateHandler(this.OnAnimControllerUpdate);
        }

        /// <summary>
        /// Maps each particle node's current keyframe values onto its GameObject and
        /// ParticleSystem: position, rotation, colour and emission.
        /// </summary>
        private void UpdateParticles()
        {
            if (this.NodeParticles != null)
            {
                for (int i = 0; i < this.NodeParticles.Count; i++)
                {
                    // Each view uses the node state at nodeStatesParticleOffset plus its node
                    // index.
                    AnimController2D.Node node = this.AnimController.nodeStates[this.AnimController.nodeStatesParticleOffset + this.NodeParticles[i].nodeIndex];
                    GameObject go = this.NodeParticles[i].go;
                    // Slots 0 to 2 are position, slot 5 is rotation in radians, slots 6 to 9 are
                    // colour, with alpha on a 0 to 100 scale, and slot 10 is the emission
                    // multiplier. For example, alpha 100 with tint alpha 1 gives 1.0.
                    float num2 = node.currentKeyFrameValue[0];
                    float num3 = node.currentKeyFrameValue[1];
                    float f = node.currentKeyFrameValue[2];
                    float num5 = node.currentKeyFrameValue[5];
                    float num6 = this.TintColor.r * node.currentKeyFrameValue[6];
                    float num7 = this.TintColor.g * node.currentKeyFrameValue[7];
                    float num8 = this.TintColor.b * node.currentKeyFrameValue[8];
                    float num9 = (this.TintColor.a * node.currentKeyFrameValue[9]) * 0.01f;
                    float num10 = node.currentKeyFrameValue[10];
                    if (go)
                    {
                        // Positions are scaled by 0.02, so 50 becomes 1.0. The controller's
                        // baseline is subtracted when it is baked, and Z flips sign with Flipped.
                        go.transform.localPosition = new Vector3(((num2 * 0.02f) - ((this.AnimController.bakedBaseline ? this.AnimController.Baseline.x : 0f))), ((num3 * 0.02f) - ((this.AnimController.bakedBaseline ? this.AnimController.Baseline.y : 0f))), (f * 0.02f) * (this._flipped ? 1 : -1));
                        // 57.29578 converts radians to degrees. The result is added to the
                        // prefab's original Z rotation, while X and Y stay at their original
                        // values.
                        go.transform.localRotation = Quaternion.Euler(this.NodeParticles[i].InitialRotationX, this.NodeParticles[i].InitialRotationY, this.NodeParticles[i].InitialRotationZ + (num5 * 57.29578f));
                        ParticleSystem ps = this.NodeParticles[i].ps;
                        if (ps)
                        {
                            Color initialStartColor = this.NodeParticles[i].initialStartColor;
                            ps.startColor = new Color(initialStartColor.r * num6, initialStartColor.g * num7, initialStartColor.b * num8, initialStartColor.a * num9);
                            ps.emissionRate = this.NodeParticles[i].initialEmissionRate * num10;
                            // Emission at or below 0.0001 stops the system but leaves its
                            // GameObject active.
                            if (num10 > 0.0001f)
                            {
                                if (!ps.isPlaying)
                                {
                                    go.SetActive(true);
                                    ps.Play(true);
                                }
                            }
                            else if (ps.isPlaying)
                            {
                                ps.Stop(true);
                            }
                        }
                    }
                }
            }
        }

        public bool FaceCamera
        {
            get
            {
                return this.faceCamera;
            }
            set
            {
                this.faceCamera = value;
            }
        }

        public bool Flipped
        {
            get
            {
                return this._flipped;
            }
            set
            {
                this._flipped = value;
                // Reorients the transform even when FaceCamera is false, then refreshes particles
                // so their mirrored Z takes effect at once.
                base.transform.forward = Anim2DConstants.GlobalDirForward * (this._flipped ? -1 : 1);
                if (this.AnimController != null)
                {
                    this.UpdateParticles();
                }
            }
        }

        public Color TintColor
        {
            get
            {
                return this.tintColor;
            }
            // Materials carry the tint from when they were built, so changing it rebuilds
            // everything. A caller-supplied controller is kept, but a cached one is released and
            // acquired again.
            set
            {
                this.tintColor = value;
                AnimController2D controller = (this.cachedController == null) ? this.AnimController : null;
                this.Kill();
                this.AnimController = controller;
                this.Initialize();
            }
        }

        public AnimData2DProperties animProperties
        {
            get
            {
                return this._animProperties;
            }
            set
            {
                this._animProperties = value;
                // Rebuilds only when a cached controller exists and its properties differ by
                // value. Assigning a new object with the same time scale and baked baseline does
                // not rebuild.
                if ((this.cachedController != null) && (this.cachedController.properties != this._animProperties))
                {
                    this.Kill();
                    this.Initialize();
                }
            }
        }

        [AdvancedInspector.Inspect]
        public float CurrentTime
        {
            get
            {
				return (AnimController != null) ? AnimController.CurrentTime : 0.0f;
            }
            set
            {
                if (this.AnimController != null)
                {
                    // Clamped to the data's StartTime..EndTime. With no controller the value is
                    // ignored.
                    this.AnimController.CurrentTime = Mathf.Clamp(value, this.AnimController.AnimData.StartTime, this.AnimController.AnimData.EndTime);
                }
            }
        }

        public uint PickId
        {
            get
            {
                return this.pickId;
            }
        }

        public bool Paused
        {
            get
            {
                return this.paused;
            }
            set
            {
                this.paused = value;
            }
        }

        [AdvancedInspector.Inspect]
        public string SortingLayerName
        {
            get
            {
                return this._sortingLayerName;
            }
            set
            {
                this._sortingLayerName = value;
                if (this.meshRenderer != null)
                {
                    this.meshRenderer.sortingLayerName = this._sortingLayerName;
                }
                if (this.NodeParticles != null)
                {
                    for (int i = 0; i < this.NodeParticles.Count; i++)
                    {
                        // Particle settings are reached through each view's ParticleSystem and its
                        // child renderers.
                        ParticleSystemRenderer[] componentsInChildren = this.NodeParticles[i].ps.GetComponentsInChildren<ParticleSystemRenderer>(true);
                        for (int j = 0; j < componentsInChildren.Length; j++)
                        {
                            componentsInChildren[j].sortingLayerName = this._sortingLayerName;
                        }
                    }
                }
            }
        }

        [AdvancedInspector.Inspect]
        public int SortingLayerOrder
        {
            get
            {
                return this._sortingLayerOrder;
            }
            set
            {
                this._sortingLayerOrder = value;
                if (this.meshRenderer != null)
                {
                    this.meshRenderer.sortingOrder = this._sortingLayerOrder;
                }
                if (this.NodeParticles != null)
                {
                    for (int i = 0; i < this.NodeParticles.Count; i++)
                    {
                        ParticleSystemRenderer[] componentsInChildren = this.NodeParticles[i].ps.GetComponentsInChildren<ParticleSystemRenderer>(true);
                        for (int j = 0; j < componentsInChildren.Length; j++)
                        {
                            componentsInChildren[j].sortingOrder = this._sortingLayerOrder;
                        }
                    }
                }
            }
        }

        [AdvancedInspector.Inspect]
        public float TimeScale
        {
            get
            {
                // Reads 0 while no controller is set, and setting it then has no effect.
                return (this.AnimController == null) ? 0f : this.AnimController.TimeScale;
            }
            set
            {
                if (this.AnimController != null)
                {
                    this.AnimController.TimeScale = value;
                }
            }
        }

        /// <summary>
        /// A struct held in a List, so reading an element yields a copy. Changing a field would
        /// need the element written back.
        /// </summary>
        private struct ParticleNodeView
        {
            public int nodeIndex;
            public GameObject go;
            public ParticleSystem ps;
            public ParticleScaling pscale;
            public float initialEmissionRate;
            public Color initialStartColor;
            public float InitialRotationX;
            public float InitialRotationY;
            public float InitialRotationZ;
        }

        /// <summary>
        /// oldanimdata is null when nothing was assigned before.
        /// </summary>
        public delegate void OnAnimChangeHandler(AnimRenderer2D anim, AnimData2D oldanimdata, AnimData2D newanimdata);
    }
}
