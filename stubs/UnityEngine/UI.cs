// Stand-in for the Unity engine: RectTransform, the UI components and Engine.Pointer, which delivers
// the host's pointer events. UI objects live on a screen-space overlay: world positions are pixels.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // The transform of a UI object, pivot at the centre. The rect's size is sizeDelta plus the
    // parent's size times the anchor spread.
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform parentRect)
                {
                    size += Vector2.Scale(parentRect.rect.size, anchorMax - anchorMin);
                }
                return new Rect(-size.x / 2, -size.y / 2, size.x, size.y);
            }
        }

        // The pivot's place relative to the anchors' centre in the parent's rect.
        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = Vector2.zero;
                if (parent is RectTransform parentRect)
                {
                    Rect p = parentRect.rect;
                    reference = new Vector2(p.x, p.y) + Vector2.Scale(p.size, (anchorMin + anchorMax) / 2);
                }
                return (Vector2)localPosition - reference;
            }
        }
    }

    public static partial class Engine
    {
        // A pointer event, kind "down", "drag" or "up", for the enabled handlers of the active target,
        // or of its nearest parent that has some.
        public static void Pointer(GameObject target, string kind, Vector2 position)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            PointerEventData data = new PointerEventData { position = position };
            switch (kind)
            {
                case "down":
                    Deliver<IPointerDownHandler>(target, handler => handler.OnPointerDown(data));
                    break;
                case "drag":
                    Deliver<IDragHandler>(target, handler => handler.OnDrag(data));
                    break;
                case "up":
                    Deliver<IPointerUpHandler>(target, handler => handler.OnPointerUp(data));
                    break;
                default:
                    throw new ArgumentException("Unknown pointer event: " + kind);
            }
        }

        private static void Deliver<T>(GameObject target, Action<T> call) where T : class
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                T[] handlers = Array.FindAll(t.gameObject.GetComponents<T>(), IsEnabled);
                foreach (T handler in handlers)
                {
                    // A handler may disable another one during the same event.
                    if (IsEnabled(handler))
                    {
                        call(handler);
                    }
                }
                if (handlers.Length > 0)
                {
                    return;
                }
            }
        }

        private static bool IsEnabled(object handler)
        {
            return !(handler is Behaviour behaviour) || (behaviour.enabled && behaviour.gameObject.activeInHierarchy);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        // Part of a filled image that shows, 0..1.
        public float fillAmount = 1f;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Selectable : MonoBehaviour
    {
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    // Changes of isOn invoke onValueChanged with the new value.
    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        private bool on;

        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(on);
                }
            }
        }
    }
}
