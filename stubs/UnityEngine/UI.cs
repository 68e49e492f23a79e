// Stand-in for the Unity engine: RectTransform, the UI components (UnityEngine.UI: Graphic, Image,
// Text, Selectable, Button, Toggle) and Engine.Pointer, which delivers the host's pointer events.
// UI objects live on a screen-space overlay canvas: world positions are screen pixels.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// The transform of a UI object. localPosition is the pivot's place relative to the parent's
    /// pivot; anchoredPosition is the pivot's place relative to the anchor reference point in the
    /// parent's rect. The rect's size is sizeDelta plus the parent's size times the anchor spread.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>The rect in local space: (-w * pivot.x, -h * pivot.y, w, h).</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                RectTransform parentRect = parent as RectTransform;
                if (parentRect != null)
                {
                    Rect p = parentRect.rect;
                    size = new Vector2(size.x + p.width * (anchorMax.x - anchorMin.x), size.y + p.height * (anchorMax.y - anchorMin.y));
                }
                return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 local = localPosition;
                Vector2 reference = AnchorReference();
                return new Vector2(local.x - reference.x, local.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        private Vector2 AnchorReference()
        {
            RectTransform parentRect = parent as RectTransform;
            if (parentRect == null)
            {
                return Vector2.zero;
            }
            Rect p = parentRect.rect;
            float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
            float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
            return new Vector2(p.x + p.width * ax, p.y + p.height * ay);
        }
    }

    public static partial class Engine
    {
        private class PointerState
        {
            public Vector2 last;
            public Vector2 press;
        }

        private static ConditionalWeakTable<GameObject, PointerState> pointerStates = new ConditionalWeakTable<GameObject, PointerState>();

        /// <summary>
        /// A pointer event on a UI object: kind "down", "drag", "up" or "click" calls OnPointerDown,
        /// OnDrag, OnPointerUp or OnPointerClick on the handlers (EventTrigger entries included) of
        /// the active and enabled components of the target; when the target has none, the event
        /// goes up to the nearest parent that has some, as Unity's event system does. Nothing
        /// happens on an inactive target.
        /// </summary>
        public static void Pointer(GameObject target, string kind, Vector2 position)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            PointerState state = pointerStates.GetOrCreateValue(target);
            PointerEventData data = new PointerEventData();
            data.position = position;
            if (kind == "down")
            {
                state.press = position;
                data.delta = Vector2.zero;
            }
            else
            {
                data.delta = position - state.last;
            }
            data.pressPosition = state.press;
            state.last = position;

            switch (kind)
            {
                case "down":
                    Deliver<IPointerDownHandler>(target, h => h.OnPointerDown(data));
                    break;
                case "drag":
                    Deliver<IDragHandler>(target, h => h.OnDrag(data));
                    break;
                case "up":
                    Deliver<IPointerUpHandler>(target, h => h.OnPointerUp(data));
                    break;
                case "click":
                    Deliver<IPointerClickHandler>(target, h => h.OnPointerClick(data));
                    break;
                default:
                    throw new System.ArgumentException("Unknown pointer event: " + kind);
            }
        }

        private static void Deliver<T>(GameObject target, System.Action<T> call) where T : class
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                List<T> handlers = new List<T>();
                foreach (T handler in t.gameObject.GetComponents<T>())
                {
                    if (IsEnabled(handler))
                    {
                        handlers.Add(handler);
                    }
                }
                if (handlers.Count > 0)
                {
                    foreach (T handler in handlers)
                    {
                        // A handler may disable another one during the same event.
                        if (IsEnabled(handler))
                        {
                            call(handler);
                        }
                    }
                    return;
                }
            }
        }

        private static bool IsEnabled(object handler)
        {
            Behaviour behaviour = handler as Behaviour;
            return behaviour == null || (behaviour.enabled && behaviour.gameObject.activeInHierarchy);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        /// <summary>Part of a filled image that shows, 0..1.</summary>
        public float fillAmount = 1f;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    /// <summary>A click on an interactable button invokes onClick.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
            {
                onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// isOn changes invoke onValueChanged with the new value; a click on an interactable toggle
    /// flips isOn.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        private bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
            {
                isOn = !isOn;
            }
        }
    }
}
