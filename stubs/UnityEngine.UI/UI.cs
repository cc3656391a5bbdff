// Stand-in for Unity's UI (UnityEngine, UnityEngine.UI): canvases, canvas groups, images, texts,
// buttons and toggles with the members the app calls; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => listeners.Add(a);
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        bool on;
        public ToggleGroup group { get; set; }
        /// <summary>Turning a grouped toggle on turns the group's others off.</summary>
        public bool isOn
        {
            get => on;
            // This stub raises no onValueChanged, and it lets the only on toggle of a group be
            // turned off. Unity's Toggle raises the event, and it keeps that toggle on unless the
            // group allows switch-off.
            set
            {
                on = value;
                if (value && group != null)
                    foreach (var t in group.toggles) if (t != this) t.on = false;
            }
        }
    }

    public class ToggleGroup : Behaviour
    {
        internal IEnumerable<Toggle> toggles => FindObjectsOfType<Toggle>().Where(t => t.group == this);
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn);
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}
