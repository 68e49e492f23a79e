// Stand-in for the Unity engine: UnityEngine.EventSystems (pointer event data, the pointer handler
// interfaces and EventTrigger). The host feeds pointer events with Engine.Pointer (in UI.cs).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        // Pointer position in screen pixels.
        public Vector2 position;
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public enum EventTriggerType
    {
        PointerDown,
        PointerUp,
        Drag
    }

    // Passes the pointer events it receives to its entries of the matching type, in list order.
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id && entry.callback != null)
                {
                    entry.callback.Invoke(eventData);
                }
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);

        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);

        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
    }
}
