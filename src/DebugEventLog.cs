/*
 * Writes a console line for each pointer down, pointer up, click and drag start on this object,
 * naming the object under the pointer's current raycast. Unity's event system calls these
 * handlers, so the object needs to be a raycast target for them to fire.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class DebugEventLog : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log("PointerDown : " + eventData.pointerCurrentRaycast.gameObject);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Debug.Log("OnPointerUp : " + eventData.pointerCurrentRaycast.gameObject);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("OnPointerClick : " + eventData.pointerCurrentRaycast.gameObject);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        Debug.Log("OnBeginDrag : " + eventData.pointerCurrentRaycast.gameObject);
    }
}
