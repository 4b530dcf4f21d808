/*
 * Fades an Image's alpha along curveAlpha, with an optional delay before each run, either looping
 * or once. Play resets the timers and starts from alpha 0, Update advances them each frame, and
 * Stop clears them; when isHide is set, Play activates and Stop deactivates the game object. When
 * syncObj is set, the timer getters read that component's timers, so several animators can share
 * one timing.
 */
using UnityEngine;
using UnityEngine.UI;


public class AutoAlphaAnimte : MonoBehaviour
{
	public enum PlayMode{ Loof, Once,}

	private float m_animationTImer;
	private float m_delalyTimer;

	//delay time sync 용 실제 사용되는 변수 wing의 것들에 reflection 됨, 
	public float animationTImer
	{
		get
		{
			if( syncObj != null)
				return syncObj.animationTImer;
			return m_animationTImer;
		}
		set
		{
			m_animationTImer = value;
		}
	}
	public float delalyTimer
	{
		get
		{
			if( syncObj != null)
				return syncObj.delalyTimer;
			return m_delalyTimer;
		}
		set
		{
			m_delalyTimer = value;
		}
	}

	public AutoAlphaAnimte syncObj;

	public float AnimationTIme;//1일 경우 이것을 실행하는 시간이 1초
	public AnimationCurve curveAlpha;//alpha Curve

	public float DelayTime; 
	public bool isHide;	//hide되고 안되고를 정할수 있음.
	private bool m_Init = false;

	private bool m_isPlaying = false;

	public bool isAuto = false;

	public bool isRandomDelay;
	public int minDelayTime;
	public int maxDelayTime;

    public bool isNoDelay = true;
    public PlayMode m_playMode = PlayMode.Loof;
	
	public void Awake()
	{
		if(targetSprite == null)
		{
			targetSprite = GetComponent<Image>();
		}

		color = targetSprite.color;
		m_Init = true;
	}
    
   
	public void OnEnable()
	{
		if( isAuto == true)
		{
			Play();
		}
	}
	public void OnDisable()
	{
		if(m_Init == true)
		{
			Stop();
		}
	}

    public bool IsPlaying
    {
        get
        {
            return m_isPlaying;
        }
    }

    public void Play()
    {
        if ( m_Init == true && m_isPlaying == false)
        {
            m_isPlaying = true;

			if (isRandomDelay == true)
            {
				DelayTime = Util.RandFloat(minDelayTime, maxDelayTime);
            }
            
			// With isNoDelay the delay timer starts already at DelayTime, so the first Update
			// passes the delay check and the fade begins at once; otherwise it waits DelayTime
			// seconds.
			if(isNoDelay == true)
			{
				delalyTimer = DelayTime; //init
			}
			else
			{
				delalyTimer = 0;
			}
			
			animationTImer = 0f;
            //alpha 0에서 시작
			color.a = 0f;
			targetSprite.color = color;

            if (isHide == true)
            {
                Util.Active(gameObject);
            }
        }

    }
    /*
        Hide라는거는 비활성화 라는 것
     */
    public void Stop()
    {
        if ( m_Init == true)
        {
            m_isPlaying = false;
			animationTImer = 0f;
			delalyTimer = 0f;

            if (isHide == true)
            {
                Util.Deactive(gameObject);
            }
        }
    }

    public void Update()
    {
        if( m_isPlaying == true)
        {          
			delalyTimer += Time.deltaTime;
			
			// Strictly greater: with DelayTime 2 and isNoDelay false, fading starts on the first
			// frame after more than 2 seconds have accumulated.
			if( delalyTimer > DelayTime )
			{
				animationTImer += Time.deltaTime;
				if( animationTImer < AnimationTIme )
				{
					// Normalised time into the curve, e.g. AnimationTIme 0.5 and 0.2 seconds in
					// samples the curve at 0.4.
					float alpha = curveAlpha.Evaluate(animationTImer/AnimationTIme);
					color.a = alpha;
					targetSprite.color = color;
				}
				else
				{
					// Each run ends on the curve's value at 1, so the last frame lands exactly on
					// the end alpha.
					float alpha = curveAlpha.Evaluate(1);
					color.a = alpha;
					targetSprite.color = color;
					
					animationTImer = 0f;

                    // Only without isNoDelay is the delay restarted (and redrawn when random)
                    // between runs; with isNoDelay the delay timer stays past DelayTime and runs
                    // follow each other directly.
                    if (isNoDelay == false)
                    {
                        delalyTimer = 0f;
						if (isRandomDelay == true)
						{
							DelayTime = Util.RandFloat(minDelayTime, maxDelayTime);
						}
					}

                    if (m_playMode == PlayMode.Once)
                    {
                        Stop();
                    }
                }
			}
        }
    }

	public Image targetSprite;
	private Color color;

	
}
