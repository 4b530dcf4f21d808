/*
 * Controls one block piece in the UI: its parent, scale, position, pivot and opacity. SetArea
 * moves the piece under a new parent and sets it up for the drag, drop, next or hit area. Awake
 * records the container's starting scale, which ResetScaling returns to, and makes sure a
 * CanvasGroup exists. SetArea sets its alpha back to 1, and AlphaAnimateHide fades it out through
 * a tween that calls OnOpacityUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

public class TBBlockGroup : MonoBehaviour {


    [SerializeField]
    public int groupType;   //단일, 3개짜리...

    public TBBlockShape ObjectDetails;
    public int blockProbability;//블럭 생성 확률

    public Transform blocksContainer;
    /// <summary>
    /// Captured in Awake; Vector3.one if there is no container.
    /// </summary>
    Vector3 OrigionalScale;
    public CanvasGroup canvasGroup { get; private set; }

    private Transform m_cachedTrans;
    public Transform cachedTrans
    {
        get
        {
            if(m_cachedTrans == null)
            {
                m_cachedTrans = transform;
            }

            return m_cachedTrans;
        }
    }

    private RectTransform m_cachedRectTrans;
    public RectTransform cachedRectTrans
    {
        get
        {
            if(m_cachedRectTrans == null)
            {
                m_cachedRectTrans = GetComponent<RectTransform>();
            }

            return m_cachedRectTrans;
        }
    }

    private RectTransform m_blocksContainerRectTrans;
    /// <summary>
    /// Resolved from blocksContainer on first use, so blocksContainer must be set before anything
    /// uses it.
    /// </summary>
    public RectTransform blocksContainerRectTrans
    {
        get
        {
            if(m_blocksContainerRectTrans == null)
            {
                m_blocksContainerRectTrans = blocksContainer.GetComponent<RectTransform>();
            }

            return m_blocksContainerRectTrans;
        }
    }

    public TBBlockColorName thisBlockColorName;
    void Awake()
    {
        if (blocksContainer != null)
            OrigionalScale = blocksContainer.localScale;
        else
            OrigionalScale = Vector3.one;

        canvasGroup = GetComponent<CanvasGroup>();
        // A CanvasGroup added here ignores input and raycasts. One that already exists on the
        // object keeps its own settings.
        if(canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.ignoreParentGroups = false;
        }
    }

    public void SetScaling(Vector3 scale)
    {
        if (blocksContainer != null)
        {
            blocksContainer.localScale = scale;
        }
    }

    public void SetPivot(Vector2 pivot)
    {
        if(blocksContainerRectTrans != null)
        {
            blocksContainerRectTrans.pivot = pivot;
        }
    }

    public void SetArea(Transform parent, TBBlockGroupArea area)
    {
        // The group itself always goes back to unit scale and full alpha, which undoes an earlier
        // AlphaAnimateHide. Only the container's scale depends on the area.
        cachedTrans.SetParent(parent);
        cachedTrans.localScale = Vector3.one;

        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
        }

        switch (area)
        {
            case TBBlockGroupArea.DragArea:
                {
                    // The drag area uses unit container scale rather than the captured original,
                    // and parks the group at y 9999 until it is moved.
                    SetScaling(Vector3.one);
                    cachedRectTrans.anchoredPosition3D = new Vector3(0f, 9999f, 0f);
                    SetPivot(new Vector2(0.5f, 0f));
                    break;
                }
            case TBBlockGroupArea.DropArea:
                {
                    ResetScaling();
                    cachedRectTrans.anchoredPosition3D = Vector3.zero;
                    SetPivot(new Vector2(0.5f, 0f));
                    break;
                }
            case TBBlockGroupArea.NextArea:
                {
                    ResetScaling();
                    cachedRectTrans.anchoredPosition3D = Vector3.zero;
                    SetPivot(new Vector2(0.5f, 0.5f));
                    break;
                }
            // The hit area leaves the container's current scale as it is.
            case TBBlockGroupArea.HitArea:
                {
                    cachedRectTrans.anchoredPosition3D = Vector3.zero;
                    SetPivot(new Vector2(0.5f, 0.5f));
                    break;
                }
            // Any other area gets only the new parent, unit scale and full alpha.
            default:
                break;
        }
    }

    public void ResetScaling()
    {
        if (blocksContainer != null)
        {
            blocksContainer.localScale = OrigionalScale;
        }
    }

    /// <summary>
    /// Named in the tween hash in AlphaAnimateHide as its update callback.
    /// </summary>
    void OnOpacityUpdate(float Opacity)
    {
        if(canvasGroup != null)
        {
            canvasGroup.alpha = Opacity;
        }
    }

    public void AlphaAnimateHide()
    {

        // Waits 0.4 s, then fades the CanvasGroup from 1 to 0 over 0.1 s, so the piece is hidden
        // 0.5 s after the call.
        EGTweenExtentions.ValueTo(this.gameObject, EGTween.Hash(
        "From", 1,
        "To", 0,
        "Time", 0.1f,
        "delay", 0.4f,
        "onupdate", "OnOpacityUpdate",
        "onupdatetarget", this.gameObject,
        "ignoretimescale", false));

    }
}
[System.Serializable]
public class TBBlockShapeDetails
{
    public int rowID;    // Y값
    public int columnId;  // X값
}
