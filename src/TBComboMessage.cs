/*
 * Shows a combo count that pops in, holds and fades out. Setting currentAnimStep stops the running
 * coroutine and starts the one for the new step, so each coroutine ends by setting the next step.
 * Fade-in and the text pulse go to waiting, waiting goes to fade-out, and fade-out hides the
 * object. ShowMessage decides whether a new combo only pulses the number on a message that is
 * already visible or restarts the fade-in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class TBComboMessage : MonoBehaviour
{
    public AnimationCurve scaleCurve;
    public AnimationCurve alphaCurve;

    /// <summary>
    /// Both speeds are per-second rates for alpha and scale.
    /// </summary>
    [Range(0f, 100f)]
    public float alphaAnimSpeed = 1f;
    [Range(0f, 100f)]
    public float scaleAnimSpeed = 1f;

    public Text txt_number;
    /// <summary>
    /// Mirrors txt_number's text on each update.
    /// </summary>
    public Text txt_dummyNumer;
    public Image img_combo;

    int m_combo;

    Coroutine m_animCoroutine;
    /// <summary>
    /// Ensures the reset to transparent at normal scale happens only on the first call after
    /// hiding.
    /// </summary>
    bool m_isShow = false;

    AnimStep m_currentAnimStep;
    public AnimStep currentAnimStep
    {
        get { return m_currentAnimStep; }
        private set
        {
            m_currentAnimStep = value;
            if (m_animCoroutine != null)
                StopCoroutine(m_animCoroutine);

            switch (currentAnimStep)
            {
                case AnimStep.fadeIn:
                    m_animCoroutine = StartCoroutine(_FadeIn());
                    break;
                case AnimStep.txtScaleAnim:
                    m_animCoroutine = StartCoroutine(_TxtScaleAnim());
                    break;
                case AnimStep.waiting:
                    m_animCoroutine = StartCoroutine(_Waiting());
                    break;
                case AnimStep.fadeOut:
                    m_animCoroutine = StartCoroutine(_FadeOut());
                    break;
            }
        }
    }

    public void ShowMessage(int combo)
    {
        if (!m_isShow)
        {
            Color color = img_combo.color;
            color.a = 0;
            img_combo.color = color;
            transform.localScale = Vector3.one;
            gameObject.SetActive(true);

            m_isShow = true;
        }

        m_combo = combo;

        // While the message is fully visible only the number pulses; during fade-in or fade-out
        // the whole message restarts from fade-in.
        if (currentAnimStep == AnimStep.waiting || currentAnimStep == AnimStep.txtScaleAnim)
        {
            currentAnimStep = AnimStep.txtScaleAnim;
        }
        else
        {
            // The default step is fadeIn, so a first show also passes here; an interrupted
            // fade-out instead restarts from its current alpha.
            if (currentAnimStep == AnimStep.fadeIn)
            {
                Color color = img_combo.color;
                color.a = 0;
                img_combo.color = color;
                transform.localScale = Vector3.one;
            }

            currentAnimStep = AnimStep.fadeIn;
        }
    }

    public void HideMessage()
    {
        gameObject.SetActive(false);
        m_isShow = false;
    }

    IEnumerator _FadeIn()
    {
        Color prevColor = img_combo.color, color = img_combo.color;
        float scale = transform.localScale.x;

        txt_number.text = m_combo.ToString();
        txt_dummyNumer.text = txt_number.text;

        while (color.a < 1 || scale < 1.2f)
        {
            // Scale grows toward 1.2 faster as it gets closer: progress p = (scale - 1)/0.2 adds
            // sineIn(p) to the base rate.
            scale = Mathf.Min(scale + Time.deltaTime * scaleAnimSpeed * (1f + 1 * Ease.sineIn(((scale - 1f) / (1.2f - 1f)))), 1.2f);
            // Alpha follows the same progress, from the alpha at start to full at scale 1.2.
            color.a = prevColor.a + (1f - prevColor.a) * Ease.sineIn((scale - 1f) / (1.2f - 1f));
            txt_number.color = color;
            img_combo.color = color;
            transform.localScale = Vector3.one * scale;
            yield return null;
        }

        // Then shrinks back to 1 with the same progress-weighted rate.
        while (scale > 1)
        {
            scale = Mathf.Max(scale - Time.deltaTime * scaleAnimSpeed * (1f + 1 * Ease.sineIn(((scale - 1f) / (1.2f - 1f)))), 1f);
            transform.localScale = Vector3.one * scale;
            yield return null;
        }

        // Cleared first so the setter does not stop the coroutine that is making the call.
        m_animCoroutine = null;
        currentAnimStep = AnimStep.waiting;
        yield break;
    }

    IEnumerator _TxtScaleAnim()
    {
        float scale = txt_number.transform.localScale.x;

        txt_number.text = m_combo.ToString();
        txt_dummyNumer.text = txt_number.text;

        // Linear pulse from the current text scale up to 1.1 and back to 1; at speed 1 each half
        // of a pulse from 1 takes 0.1 seconds.
        while (scale < 1.1f)
        {
            scale = Mathf.Min(scale + Time.deltaTime * scaleAnimSpeed, 1.1f);
            txt_number.transform.localScale = Vector3.one * scale;
            yield return null;
        }

        while (scale > 1)
        {
            scale = Mathf.Max(scale - Time.deltaTime * scaleAnimSpeed, 1f);
            txt_number.transform.localScale = Vector3.one * scale;
            yield return null;
        }

        m_animCoroutine = null;
        currentAnimStep = AnimStep.waiting;
        yield break;
    }

    IEnumerator _Waiting()
    {
        // Holds the message fully visible before fading.
        yield return new WaitForSeconds(0.6f);
        m_animCoroutine = null;
        currentAnimStep = AnimStep.fadeOut;
        yield break;
    }

    IEnumerator _FadeOut()
    {
        Color color = img_combo.color;
        while (color.a > 0)
        {
            // Fades faster while more opaque: the rate is alphaAnimSpeed times 2 plus 2*sineIn(a).
            color.a = Mathf.Clamp01(color.a - Time.deltaTime * alphaAnimSpeed * (2f + 2 * Ease.sineIn((color.a / 1f))));
            txt_number.color = color;
            img_combo.color = color;
            yield return null;
        }

        m_animCoroutine = null;
        HideMessage();
        yield break;
    }

    public enum AnimStep
    {
        fadeIn,
        txtScaleAnim,
        waiting,
        fadeOut
    }
}
