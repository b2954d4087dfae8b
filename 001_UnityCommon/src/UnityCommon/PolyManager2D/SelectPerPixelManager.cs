using UnityEngine;
using UnityCommon.Singleton;

namespace UnityCommon.PolyManager2D
{
    /// <summary>
    /// Finds the object drawn at a screen pixel. Pickable renderers switch to their pick colour
    /// while OnPickRenderStart is in force; the camera draws one frame off screen, the pixel is
    /// read back and its colour turned into a pick id.
    /// </summary>
    public class SelectPerPixelManager : SingletonBehaviour<SelectPerPixelManager>
    {
        public delegate void OnPickRenderStartHandler();
        public delegate void OnPickRenderEndHandler();

        public event OnPickRenderStartHandler OnPickRenderStart;
        public event OnPickRenderEndHandler OnPickRenderEnd;

        /// <summary>
        /// x and y are screen pixels; a null camera means the main camera. Returns null where no
        /// pickable object is drawn.
        /// </summary>
        public GameObject SelectGameObject(Camera camera, int x, int y)
        {
            if (camera == null)
            {
                camera = Camera.main;
            }
            if (camera == null || x < 0 || y < 0 || x >= Screen.width || y >= Screen.height)
            {
                return null;
            }

            if (OnPickRenderStart != null)
            {
                OnPickRenderStart();
            }
            RenderTexture target = new RenderTexture(Screen.width, Screen.height, 24);
            RenderTexture previousTarget = camera.targetTexture;
            camera.targetTexture = target;
            camera.Render();
            camera.targetTexture = previousTarget;

            RenderTexture previousActive = RenderTexture.active;
            RenderTexture.active = target;
            Texture2D pixel = new Texture2D(1, 1);
            pixel.ReadPixels(new Rect(x, y, 1, 1), 0, 0);
            RenderTexture.active = previousActive;
            if (OnPickRenderEnd != null)
            {
                OnPickRenderEnd();
            }

            Color32 color = pixel.GetPixel(0, 0);
            Destroy(pixel);
            Destroy(target);
            return PickIDGenerator.GetGameObject(PickIDGenerator.color_2_renderid(color.r, color.g, color.b));
        }
    }
}
