/*
 * Limits UI raycast hits to the area of a BoxCollider2D on the same object. Without a collider,
 * every point counts as a hit.
 */
using UnityEngine;

public class RaycastFilter : MonoBehaviour, ICanvasRaycastFilter

{
    RectTransform rectTransform;

    BoxCollider2D collider2D;

    public void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        collider2D = GetComponent<BoxCollider2D>();
    }

    public bool IsRaycastLocationValid(Vector2 screenPosition, Camera raycastEventCamera)
    {
        if (collider2D == null)
        {
            return true;
        }

        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPosition, raycastEventCamera, out localPos);

        //컬라이더 보정
        var pivotOffset = rectTransform.pivot - new Vector2(0.5f, 0.5f);
        var sizeDeltaOffset = Vector2.Scale(rectTransform.rect.size, pivotOffset);

        var contentPosition = localPos + sizeDeltaOffset;

        Rect containsRect = new Rect(collider2D.offset.x - collider2D.size.x / 2, collider2D.offset.y - collider2D.size.y / 2, collider2D.size.x, collider2D.size.y);

        bool isContain = containsRect.Contains(contentPosition);

        Debug.Log("containsRect : " + isContain);

        return isContain;
    }
}
