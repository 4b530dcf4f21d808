// Stand-in for the Unity engine (EventSystem input - UI raycast and pointer events to the nearest handler).
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData
    {
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
        public RaycastResult pointerCurrentRaycast;
        public GameObject pointerPress;
        public GameObject pointerDrag;
        public bool dragging;
        public bool eligibleForClick;
        internal GameObject pointerClick;
    }

    /// <summary>One pointer, handled as Unity's input module does: the topmost raycast-target Graphic under the point is hit;
    /// down goes to the nearest down handler up from it, up to that same object, click when released over the same click
    /// handler, begin drag/drag to the nearest drag handler once the pointer moved past the drag threshold.</summary>
    internal static class EventSystem
    {
        const float DragThreshold = 10f;
        internal static PointerEventData s_Pointer;

        /// <summary>The topmost (last drawn: hierarchy order) active raycast-target Graphic containing the point.</summary>
        internal static GameObject Raycast(Vector2 point)
        {
            var graphics = new List<Graphic>();
            foreach (GameObject go in Host.SceneObjects())
            {
                Graphic g = go.GetComponent<Graphic>();
                if (g != null && g.isActiveAndEnabled && g.raycastTarget && g.rectTransform != null && g.rectTransform.screenRect.Contains(point))
                    graphics.Add(g);
            }
            for (int i = graphics.Count - 1; i >= 0; i--)
                if (graphics[i].Raycast(point, Camera.main)) return graphics[i].gameObject;
            return null;
        }

        /// <summary>The nearest object from go up the hierarchy with an active, enabled T handler.</summary>
        static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go == null ? null : go.m_Transform; (object)t != null; t = t.m_Parent)
                foreach (Component c in t.m_GameObject.m_Components)
                    if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)) return t.m_GameObject;
            return null;
        }

        /// <summary>Calls every T handler on go; an exception is logged, as Unity does.</summary>
        static void Execute<T>(GameObject go, Action<T> call)
        {
            if (go == null) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is T handler) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                try { call(handler); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void Hover(PointerEventData e, Vector2 point)
        {
            e.delta = point - e.position;
            e.position = point;
            e.pointerCurrentRaycast = new RaycastResult { gameObject = Raycast(point) };
        }

        internal static void Down(Vector2 point)
        {
            var e = s_Pointer = new PointerEventData { position = point, pressPosition = point, eligibleForClick = true };
            Hover(e, point);
            GameObject hit = e.pointerCurrentRaycast.gameObject;
            GameObject pressed = Handler<IPointerDownHandler>(hit);
            Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(e));
            e.pointerClick = Handler<IPointerClickHandler>(hit);
            e.pointerPress = pressed ?? e.pointerClick;
            e.pointerDrag = Handler<IDragHandler>(hit);
        }

        internal static void Move(Vector2 point)
        {
            PointerEventData e = s_Pointer;
            if (e == null) return;
            Hover(e, point);
            if (e.pointerDrag == null) return;
            if (!e.dragging && (point - e.pressPosition).sqrMagnitude >= DragThreshold * DragThreshold)
            {
                Execute<IBeginDragHandler>(e.pointerDrag, h => h.OnBeginDrag(e));
                e.dragging = true;
            }
            if (!e.dragging) return;
            if (e.pointerPress != e.pointerDrag)
            {
                Execute<IPointerUpHandler>(e.pointerPress, h => h.OnPointerUp(e));
                e.eligibleForClick = false;
                e.pointerPress = null;
            }
            Execute<IDragHandler>(e.pointerDrag, h => h.OnDrag(e));
        }

        internal static void Up(Vector2 point)
        {
            PointerEventData e = s_Pointer;
            if (e == null) return;
            Hover(e, point);
            Execute<IPointerUpHandler>(e.pointerPress, h => h.OnPointerUp(e));
            GameObject click = Handler<IPointerClickHandler>(e.pointerCurrentRaycast.gameObject);
            if (e.eligibleForClick && click != null && click == e.pointerClick)
                Execute<IPointerClickHandler>(click, h => h.OnPointerClick(e));
            s_Pointer = null;
        }
    }
}
