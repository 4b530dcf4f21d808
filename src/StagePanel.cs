/*
 * Shows and hides the stage goal panel. Show fills the stage number, the goal block sprites and
 * their remaining counts, and the moves left, reading them from StageTable and TBGamePlay, then
 * slides the panel to the anchored origin. Hide slides it up to y 280. Refresh re-reads the counts
 * and animates the number labels without moving the panel. Show and Hide share m_moveCoroutine and
 * stop any slide still running, so only one slide drives the position at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class StagePanel : MonoBehaviour
{
    public Text stageLevel;

    /// <summary>
    /// 목표로 해야하는 블록.
    /// </summary>
    public Image[] blockImages;
    public NumberLabel[] countTexts;


    public Text remainCount;

    private RectTransform m_cachedRectTrans;
    /// <summary>
    /// Looked up once on first use and reused after that.
    /// </summary>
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

    private Coroutine m_moveCoroutine;
    public float moveTime = 0.3f;


    public void Show()
    {
        if(m_moveCoroutine != null)
        {
            StopCoroutine(m_moveCoroutine);
        }

        stageLevel.text = StageTable.currentStageID.ToString();

        // Slot i of blockImages, countTexts and remainBlockCount all refer to goal i, so
        // countTexts needs at least as many entries as blockImages.
        for(int i = 0; i < blockImages.Length; i++)
        {
            if(i < StageTable.currentStage.goalDatas.Count)
            {
                // A goal with a zero count or a NONE color hides its slot, just like a slot that
                // has no goal.
                if (StageTable.currentStage.goalDatas[i].count > 0 && StageTable.currentStage.goalDatas[i].color != TBBlockColorName.NONE)
                {
                    blockImages[i].gameObject.SetActive(true);
                    blockImages[i].sprite = TBBlockColors.instance.BlockColorDic[StageTable.currentStage.goalDatas[i].color].sprite;
                    // Negative remaining counts are shown as 0; for example, -2 is shown as 0.
                    countTexts[i].SetText(Mathf.Max(TBGamePlay.instance.remainBlockCount[i], 0), false);

                }
                else
                {
                    blockImages[i].gameObject.SetActive(false);
                }
            }
            else
            {
                blockImages[i].gameObject.SetActive(false);
            }

        }

        remainCount.text = string.Format("{0}", TBGamePlay.instance.remainMoveCount);

        m_moveCoroutine = StartCoroutine(_MovePosition(Vector3.zero));
    }

    public void Hide()
    {
        if (m_moveCoroutine != null)
        {
            StopCoroutine(m_moveCoroutine);
        }

        m_moveCoroutine = StartCoroutine(_MovePosition(new Vector3(0f, 280f, 0f)));
    }

    public void Refresh()
    {
        stageLevel.text = StageTable.currentStageID.ToString();

        // Every slot is updated, hidden ones too, so remainBlockCount needs at least
        // blockImages.Length entries.
        for (int i = 0; i < blockImages.Length; i++)
        {
            countTexts[i].SetValue(Mathf.Max(TBGamePlay.instance.remainBlockCount[i], 0), 0.7f);
        }

        remainCount.text = string.Format("{0}", TBGamePlay.instance.remainMoveCount);

    }

    /// <summary>
    /// Blends from the position the panel had when the coroutine started. A new slide therefore
    /// begins wherever an interrupted one stopped.
    /// </summary>
    IEnumerator _MovePosition(Vector3 position)
    {
        float timer = 0f;
        float t = 0f;
        Vector3 currentPosition = cachedRectTrans.anchoredPosition3D;

        while (timer <= moveTime)
        {
            timer += Time.deltaTime;
            // The clamp keeps t between 0 and 1 on the last frame, where timer has passed
            // moveTime.
            t = Mathf.Clamp01(Ease.sineIn(timer / moveTime));

            cachedRectTrans.anchoredPosition3D = currentPosition * (1f - t) + position * t;

            yield return null;
        }

        // Cleared so a later Show or Hide does not stop a coroutine that has already finished.
        m_moveCoroutine = null;
    }

}
