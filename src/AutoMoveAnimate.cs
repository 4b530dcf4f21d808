using UnityEngine;

/// <summary>
/// Offsets localPosition from a base position by curve values times power, either once or
/// repeating.
/// </summary>
public class AutoMoveAnimate : MonoBehaviour
{
    public enum PlayMode { Once, Auto, Loop }

    public AnimationCurve curveX;
    public float curveXLength;
    public AnimationCurve curveY;
    public float curveYLength;
    public bool isDisappear;
    private bool m_isPlaying;
    private Transform m_transformObject;
    public Vector3 originalPosition;
    private float timer;
    private bool isPause;
    public float duration = 1f;

    private Vector3 m_defaultPosition = Vector3.zero;
    public PlayMode m_playMode = PlayMode.Auto;
    private Vector3 m_position = Vector3.zero;
    private float m_prefixPlaySpeed = 1f;
    public float power = 6f;

    public void Awake()
    {
        m_transformObject = base.transform;
        originalPosition = base.transform.localPosition;
    }

    public void SetOriginalPosition(Vector3 orignalPosition)
    {
        originalPosition = orignalPosition;
    }

    public void Play()
    {
        isPause = false;
        m_isPlaying = true;
        timer = 0f;
        base.gameObject.SetActive(true);
        if (this.isDisappear)
        {
            base.gameObject.SetActive(true);
        }
    }

    public void Start()
    {
        // The base position is fixed here, so SetOriginalPosition only takes effect if called
        // before Start. Stop snaps back to this base.
        this.m_defaultPosition = originalPosition;
        this.m_position = this.m_defaultPosition;
        if (this.m_playMode == PlayMode.Auto)
        {
            // Auto starts playing on its own. Once and Loop wait for Play, and hide at start when
            // isDisappear is set.
            this.m_isPlaying = true;
        }
        else if (this.isDisappear)
        {
            base.gameObject.SetActive(false);
        }
    }

    public void Stop()
    {
        if (this.isDisappear)
        {
            base.gameObject.SetActive(false);
        }
        this.m_transformObject.localPosition = this.m_defaultPosition;
        this.m_isPlaying = false;
        isPause = false;
    }

    /// <summary>
    /// Ignored while not playing.
    /// </summary>
    public void Pause(bool isPause)
    {
        if (m_isPlaying)
        {
            this.isPause = isPause;
        }
    }

    public void Update()
    {
        if (m_isPlaying && !isPause)
        {
            // PrefixPlaySpeed scales elapsed time; a value of 2 plays twice as fast.
            this.timer += Time.deltaTime * this.m_prefixPlaySpeed;
            if (this.timer < this.duration)
            {
                // Progress from 0 to 1 is scaled into curve time. With duration 2, timer 0.5 and
                // curveXLength 3, the curve is evaluated at 0.75, and a value of 0.5 with power 6
                // moves the object by 3.
                float valueScale = this.timer / this.duration;
                if (this.curveX != null)
                {
                    float xValue = this.curveX.Evaluate(valueScale * this.curveXLength);
                    // An axis with a null curve keeps m_position's previous value, which starts at
                    // the base position. Z stays at the base.
                    this.m_position.x = this.m_defaultPosition.x + (xValue * power);
                }
                if (this.curveY != null)
                {
                    float yValue = this.curveY.Evaluate(valueScale * this.curveYLength);
                    this.m_position.y = this.m_defaultPosition.y + (yValue * power);
                }
                this.m_transformObject.localPosition = this.m_position;
            }
            else if (this.m_playMode == PlayMode.Once)
            {
                this.timer = 0f;
                this.Stop();
            }
            else
            {
                // Auto and Loop wrap; for example, timer 2.1 with duration 2 becomes 0.1.
                this.timer = this.timer % this.duration;
                float valueScale = this.timer / this.duration;
                if (this.curveX != null)
                {
                    float xValue = this.curveX.Evaluate(valueScale * this.curveXLength);
                    this.m_position.x = this.m_defaultPosition.x + (xValue * power);
                }
                if (this.curveY != null)
                {
                    float yValue = this.curveY.Evaluate(valueScale * this.curveYLength);
                    this.m_position.y = this.m_defaultPosition.y + (yValue * power);
                }
                this.m_transformObject.localPosition = this.m_position;
            }
        }
    }

    public bool IsPlaying
    {
        get
        {
            return this.m_isPlaying;
        }
    }
    public float PrefixPlaySpeed
    {
        set
        {
            this.m_prefixPlaySpeed = value;
        }
    }
}
