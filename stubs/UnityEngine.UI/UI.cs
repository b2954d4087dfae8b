// Stand-in for the Unity engine's UI package (UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.Events): the uGUI widgets the project touches. They keep their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    // Base of the UI components; the engine calls Start like any component's message.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }
        protected virtual void OnCanvasHierarchyChanged() { }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }

        // Nothing is drawn, so there is nothing to fade.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }
    }

    public class Image : Graphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public Font font { get; set; }
    }

    // The project only copies colour blocks around; nothing reads their colours.
    [System.Serializable]
    public struct ColorBlock
    {
    }

    public class Selectable : UIBehaviour
    {
        public ColorBlock colors { get; set; }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string value = string.Empty;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get { return value; }
            set
            {
                string v = value ?? string.Empty;
                if (v == this.value)
                    return;
                this.value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        public List<OptionData> options { get; set; } = new List<OptionData>();
    }
}
