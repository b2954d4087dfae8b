// Stand-in for the Unity engine API: renderers, cameras (with real projection math), canvases and
// rect transforms. Nothing is drawn on the screen; a camera draws into a render texture only each
// renderer's box in its pick colour (Camera.Render).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume = 2, CustomProvided = 4 }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Renderer : Component
    {
        private Material[] sharedMats = new Material[0];
        private MaterialPropertyBlock propertyBlock;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public bool useLightProbes { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        public Material[] sharedMaterials
        {
            get { return (Material[])sharedMats.Clone(); }
            set { sharedMats = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material sharedMaterial
        {
            get { return sharedMats.Length > 0 ? sharedMats[0] : null; }
            set { if (sharedMats.Length == 0) sharedMats = new Material[1]; sharedMats[0] = value; }
        }

        public Material material
        {
            // This returns the shared material itself, unlike Unity, whose material getter gives
            // this renderer its own copy. A change made through it here reaches every renderer
            // that shares the material.
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                propertyBlock = null;
                return;
            }
            propertyBlock = new MaterialPropertyBlock();
            properties.CopyTo(propertyBlock);
        }

        // The world box around its mesh (its MeshFilter's); a point at its position without one.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Bounds local = filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds();
                Bounds b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f))));
                return b;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (propertyBlock != null)
                propertyBlock.CopyTo(dest);
            else
                new MaterialPropertyBlock().CopyTo(dest);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public SpriteRenderer()
        {
            material = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
        }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// The getter hands back the shared mesh, while Unity's MeshFilter.mesh makes and returns a
        /// copy for this filter. Edits made through it here change the mesh for all its users.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

    // A camera that maps between world, viewport and screen space like the engine's, and draws only
    // into a render texture (Render).
    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        public Camera()
        {
            cameras.Add(this);
        }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// This is fixed at Unity's default near plane of 0.3 and cannot be set, whereas Unity's
        /// nearClipPlane is a settable property. Every ray from ViewportPointToRay starts on this
        /// plane.
        /// </summary>
        private const float nearClipPlane = 0.3f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public TransparencySortMode transparencySortMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }

        private static bool IsLive(Camera c)
        {
            return c != null && c.isActiveAndEnabled && !c.gameObject.IsAsset;
        }

        public static Camera[] allCameras
        {
            get
            {
                cameras.RemoveAll(c => c == null);
                return cameras.FindAll(IsLive).ToArray();
            }
        }

        // The first live camera tagged "MainCamera", else null.
        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                    if (c.gameObject.tagValue == "MainCamera")
                        return c;
                return null;
            }
        }

        private Vector3 ToLocal(Vector3 world)
        {
            return Quaternion.Inverse(transform.rotation) * (world - transform.position);
        }

        private Vector3 ToWorld(Vector3 local)
        {
            return transform.position + transform.rotation * local;
        }

        // Half extents of the view at distance 1 (orthographic: at any distance).
        private Vector2 HalfExtents()
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = ToLocal(position);
            Vector2 half = HalfExtents();
            float d = orthographic ? 1f : p.z;
            if (d == 0f)
                d = 1e-6f;
            return new Vector3(0.5f + p.x / (d * half.x) * 0.5f, 0.5f + p.y / (d * half.y) * 0.5f, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents();
            float d = orthographic ? 1f : position.z;
            return ToWorld(new Vector3((position.x - 0.5f) * 2f * half.x * d, (position.y - 0.5f) * 2f * half.y * d, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.rotation * Vector3.forward : near - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // Draws into targetTexture each enabled renderer that it sees (on a layer in its culling mask)
        // as its bounds' box, flat in the _PickColor of its property block (clear without one, as no
        // art is drawn): a pixel takes the colour of the nearest box that the ray through it meets.
        public void Render()
        {
            if (targetTexture == null)
                return;
            List<KeyValuePair<Bounds, Color32>> boxes = new List<KeyValuePair<Bounds, Color32>>();
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
            {
                if (!r.enabled || r.gameObject.IsAsset || ((1 << r.gameObject.layer) & cullingMask) == 0)
                    continue;
                r.GetPropertyBlock(block);
                boxes.Add(new KeyValuePair<Bounds, Color32>(r.bounds, block.GetColor("_PickColor")));
            }
            // Pixels that no box reaches stay a default Color32, whatever clearFlags says. The
            // boxes are the bounds taken during this call, so later moves show only after Render
            // runs again.
            targetTexture.drawn = (x, y) =>
            {
                Ray ray = ScreenPointToRay(new Vector3(x + 0.5f, y + 0.5f, 0f));
                Color32 colour = new Color32();
                float nearest = float.PositiveInfinity, distance;
                foreach (KeyValuePair<Bounds, Color32> box in boxes)
                    if (box.Key.IntersectRay(ray, out distance) && distance < nearest)
                    {
                        nearest = distance;
                        colour = box.Value;
                    }
                return colour;
            };
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// The body is empty, so nothing is copied into dest, while Unity's Blit draws source into
        /// dest through the material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }

        public bool isRootCanvas
        {
            get
            {
                Transform t = transform != null ? transform.parent : null;
                return t == null || t.GetComponentInParent<Canvas>() == null;
            }
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        private Vector2 ParentSize
        {
            get
            {
                RectTransform p = parent as RectTransform;
                return p != null ? p.rect.size : Vector2.zero;
            }
        }

        // The rectangle in local space: anchors span part of the parent's rectangle, sizeDelta adds to it.
        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                Vector2 size = new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * ps.x, sizeDelta.y + (anchorMax.y - anchorMin.y) * ps.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y)); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize;
            Vector2 sd = sizeDelta;
            if (axis == Axis.Horizontal)
                sd.x = size - (anchorMax.x - anchorMin.x) * ps.x;
            else
                sd.y = size - (anchorMax.y - anchorMin.y) * ps.y;
            sizeDelta = sd;
        }
    }
}
