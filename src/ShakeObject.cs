/*
 * Shakes this transform around the local position captured in Start, for a set time. Both entry
 * points only reset the remaining time, so a call during a shake extends it instead of starting a
 * second coroutine. When the time runs out, the position snaps back.
 */
using UnityEngine;
using System.Collections;

public class ShakeObject : MonoBehaviour
{
    public float shakeAmount = 2.5f;
    public float shakeRange = 20.0f;        // 흔들리는 범위

    private float m_shakeDuration = 0.0f;
    private bool m_isShake = false;

    private Vector3 defaultPosition;
    private Coroutine shakeCoroutine = null;

    private Transform target;

    void Start()
    {
        target = transform;
        defaultPosition = target.localPosition;
    }

    public void shakeWithSpeed(float speed)
    {
        // For example, speed 300 gives 0.2 + 0.3 = 0.5 seconds.
        m_shakeDuration = 0.2f + speed / 1000f;

        if (shakeCoroutine == null)
        {
            shakeCoroutine = StartCoroutine(_Shake());
        }
    }

    public void shakeWithDuration(float duration)
    {
        m_shakeDuration = duration;

        if (shakeCoroutine == null)
        {
            shakeCoroutine = StartCoroutine(_Shake());
        }
    }

    IEnumerator _Shake()
    {
        while (m_shakeDuration > 0)
        {
            Vector3 position = target.localPosition;

            float randNrX = Random.Range(shakeAmount, -shakeAmount);
            float randNrY = Random.Range(shakeAmount, -shakeAmount);

            // Each frame moves by up to shakeAmount*80*deltaTime scaled by localScale.x, clamped
            // to shakeRange around the default. At 60 fps and scale 1 that is about 3.3 units per
            // frame, within ±20.
            position.x = Mathf.Clamp(position.x + (randNrX * 80 * Time.deltaTime * target.localScale.x), defaultPosition.x - (shakeRange * target.localScale.x), defaultPosition.x + (shakeRange * target.localScale.x));
            position.y = Mathf.Clamp(position.y + (randNrY * 80 * Time.deltaTime * target.localScale.x), defaultPosition.y - (shakeRange * target.localScale.x), defaultPosition.y + (shakeRange * target.localScale.x));

            target.localPosition = position;

            m_shakeDuration -= Time.deltaTime;

            yield return null;
        }

        target.localPosition = defaultPosition;

        shakeCoroutine = null;
    }
}
