/*
 * Scrolls a UI or scene object sideways each frame and wraps it back to the left once it passes
 * the right edge, so clouds loop across a map without end. Movement stays off until a StartMove
 * overload sets the bounds and enables it; Start does this with a size of 1100. Update moves the
 * RectTransform when the object has one and the plain Transform otherwise, testing anchored or
 * local x for the wrap.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloudObject : MonoBehaviour
{
    /// <summary>
    /// Distance beyond each side of the map: the object wraps after passing mapSize plus this value
    /// and reappears this far left of zero.
    /// </summary>
    float m_repositionDistance = 3;
    float m_mapSize= 0;
    public float speed;
    //맵이 지정되면 움직이기 시작합니다.
    bool m_isStart = false;

    public float baseSpeed = 1;
    public bool isDebug;

    protected Transform m_cachedTransform;
    public Transform cachedTransform
    {
        get {
            if (m_cachedTransform == null)
            {
                m_cachedTransform = base.transform;
            }
            return m_cachedTransform;
        }
    }

    protected RectTransform m_cachedRectTransform;
    /// <summary>
    /// When the object has no RectTransform the cache stays null, so GetComponent runs again on
    /// every access and Update falls back to the Transform path.
    /// </summary>
    public RectTransform cachedRectTransform
    {
        get
        {
            if (m_cachedRectTransform == null)
            {
                m_cachedRectTransform = GetComponent<RectTransform>();
            }
            return m_cachedRectTransform;
        }
    }

    void Start()
    {
        StartMove(1100);
    }

    public void StartMove(float mapSize)
    {
        m_isStart = true;
        m_repositionDistance = mapSize;
        m_mapSize = mapSize;
    }

    /// <summary>
    /// Unlike the one-argument overload, this keeps the current m_repositionDistance and sets the
    /// speed instead.
    /// </summary>
    public void StartMove(float mapSize, float speed)
    {
        m_isStart = true;
        m_mapSize = mapSize;
        this.speed = speed;
    }

    public void Stop()
    {
        m_isStart = false;
    }

    private void Update()
    {
        if (m_isStart)
        {
            if (cachedRectTransform != null)
            {
                // Translate moves along the object's local x axis, scaled by frame time and both
                // speed factors; the wrap test below checks the right edge only.
                cachedRectTransform.Translate(new Vector3(speed * Time.deltaTime * baseSpeed, 0));

                if (cachedRectTransform.anchoredPosition3D.x > m_mapSize + m_repositionDistance)
                {
                    // The overshoot past the edge carries over: with map size and distance both
                    // 1100, an x of 2210 becomes -1100 + 10 = -1090.
                    cachedRectTransform.anchoredPosition3D = new Vector3(-m_repositionDistance + (cachedRectTransform.anchoredPosition3D.x - (m_mapSize + m_repositionDistance)), cachedRectTransform.anchoredPosition3D.y, cachedRectTransform.anchoredPosition3D.z);
                }

            }
            else
            {

                cachedTransform.Translate(new Vector3(speed * Time.deltaTime * baseSpeed, 0));


                if (cachedTransform.localPosition.x > m_mapSize + m_repositionDistance)
                {
                    cachedTransform.localPosition = new Vector3(-m_repositionDistance + (cachedTransform.localPosition.x - (m_mapSize + m_repositionDistance)), cachedTransform.localPosition.y, cachedTransform.localPosition.z);
                }
            }
        }
    }
}
