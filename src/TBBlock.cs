/*
 * Models one board cell. TBBlockData holds the cell's row, column and color. TBBlock turns that
 * data into a sprite, and its status into alpha. Select starts a looping blink coroutine. None
 * removes any attached bomb and zeroes the score. A bomb attached through AttatchBomb hides the
 * cell's own image, and the cell passes its alpha on to the bomb. Sprites come from the
 * TBBlockColors dictionary, and a color missing there is rewritten to NONE.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TBBlockData
{
    public int blockId;
    public int rowId;
    public int columnId;
    public TBBlockColorName colorName;

    public TBBlockData(int blockId, int rowId, int columnId, TBBlockColorName colorName)
    {
        this.blockId = blockId;
        this.rowId = rowId;
        this.columnId = columnId;
        this.colorName = colorName;
    }
}
public class TBBlock : MonoBehaviour
{
    public TBBlockData blockData { get; private set; }
    public TBBlockStatus blockStatus { get; private set; }

	public Image backPanel;
	public Image block;
    public TBBomb bombObj;

    private Coroutine statusCoroutine;
	private SGuard.CSecureVar<int> se_score = new SGuard.CSecureVar<int>(0);
	public int Score
    {
		get { return se_score.Get(); }
        private set{ se_score.Set(value); }
    }

    public bool isFilled
    {
        // Select counts as filled along with Filled; Hint and None do not.
        get { return blockStatus == TBBlockStatus.Filled || blockStatus == TBBlockStatus.Select; }
    }

    public void SetBlockData(TBBlockData data)
    {
        blockData = data;
        // ApplySprite runs before the status check because it may rewrite an unknown color to
        // NONE, which sends the cell to None status instead of Filled.
        ApplySprite();

        if(blockData.colorName == TBBlockColorName.NONE)
        {
            SetBlockStatus(TBBlockStatus.None);
        }
        else
        {
            SetBlockStatus(TBBlockStatus.Filled);
        }
    }

    public void AttatchBomb(TBBomb bomb)
    {
        bombObj = bomb;
        // The block image is switched off while a bomb is attached; RemoveBomb switches it back
        // on.
        block.enabled = false;
    }

    public void RemoveBomb()
    {
        bombObj = null;
        block.enabled = true;
    }

    public void SetBlockStatus(TBBlockColorName colorName, TBBlockStatus status)
    {
        SetBlockSprite(colorName);
        SetBlockStatus(status);
    }

    public void SetBlockSprite(TBBlockColorName colorName)
    {
        // This changes the TBBlockData object passed to SetBlockData, because it is a reference
        // type, so SetBlockData must already have been called.
        blockData.colorName = colorName;
        ApplySprite();
    }

    public void SetBlockStatus(TBBlockStatus status)
    {
        // Setting the same status again does nothing, so a cell that is already blinking in Select
        // keeps its current blink.
        if(blockStatus == status)
        {
            return;
        }

        // A blink left running would keep overwriting alpha after the cell leaves Select.
        if (statusCoroutine != null)
        {
            StopCoroutine(statusCoroutine);
            statusCoroutine = null;
        }

        blockStatus = status;

        switch (blockStatus)
        {
            case TBBlockStatus.Select:
                {
                    ApplyAlpha(1f);
                    statusCoroutine = StartCoroutine(_SelectBlock());
                    break;
                }
            case TBBlockStatus.Filled:
                {
                    ApplyAlpha(1f);
                    break;
                }
            case TBBlockStatus.Hint:
                {
                    ApplyAlpha(0.6f);
                    break;
                }
            case TBBlockStatus.None:
                {
                    if(bombObj != null)
                    {
                        RemoveBomb();
                    }

                    // An emptied cell drops its bomb and its score, and becomes fully transparent.
                    SetScore(0);
                    ApplyAlpha(0f);
                    break;
                }
            default: break;
        }
    }

    public void SetScore(int score)
    {
        Score = score;
    }

    public void ApplySprite()
    {
        TBBlockColorName colorName = blockData.colorName;

        // The dictionary is filled in TBBlockColors.Start. Until then every color falls to NONE
        // with no sprite.
        if (TBBlockColors.instance.BlockColorDic.ContainsKey(colorName))
        {
            block.sprite = TBBlockColors.instance.BlockColorDic[colorName].sprite;
        }
        else
        {
            blockData.colorName = TBBlockColorName.NONE;
            block.sprite = null;
        }
        
    }

    public void ApplyAlpha(float alpha = 1f)
    {
        // Only alpha changes; the tint's RGB is kept.
        block.color = new Color(block.color.r, block.color.g, block.color.b, alpha);

        if(bombObj != null)
        {
            bombObj.ApplyAlpha(alpha);
        }
    }

    /// <summary>
    /// Runs until SetBlockStatus stops it. Each cycle fades alpha from 1 to 0 over 0.5 s, fades
    /// back from 0 to 1 over 0.5 s, then holds at full alpha for 0.5 s.
    /// </summary>
    IEnumerator _SelectBlock()
    {
        float time = 0.5f;
        float timer = 0f;
        bool reverse = false;

        while (true)
        {
            timer += Time.deltaTime;

            float t = reverse ? Ease.sineOut(Mathf.Clamp01(timer / time)) : Ease.sineIn(Mathf.Clamp01(timer / time));

            if (!reverse)
            {
                ApplyAlpha(1f - t);
            }
            else
            {
                ApplyAlpha(t);
            }                

            // When a half-cycle ends, the direction flips and timer restarts. The pause comes only
            // after the fade back in.
            if (t >= 1f)
            {
                reverse = !reverse;
                timer = 0f;

                if (!reverse)
                {
                    yield return new WaitForSeconds(0.5f);
                }
            }

            yield return null;
        }
    }
}
