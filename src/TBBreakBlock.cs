/*
 * Plays the break effect for one cleared TBBlock and moves between TBGamePlay.breakBlockPool and
 * activebreakBlocks. Show records the target block and any bomb on it, copies the block's sprite
 * and score, colors the score text at zero alpha, places the piece over the cell when there is no
 * bomb, and schedules DestoryBlock after the given delay. DestoryBlock runs once per Show. Without
 * a bomb it plays a skinned break animation, tweens the score text and shrinks the piece, then
 * schedules Hide. With a bomb it breaks the bomb and hides at once. Hide resets the position and
 * returns the object to the pool.
 */
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TBBreakBlock : MonoBehaviour
{
    public SkeletonGraphic breakEffect;
    public UnityEngine.UI.Image blockObj;
    public Text scoreText;

    public Vector3 defaultScorePosition
    {
        get;
        set;
    }

    public TBBlock targetBlock { get; private set; }
    public TBBomb targetBomb { get; private set; }
    
    public bool isBreak { get; private set; }
    public TBBlockColorName colorName { get; private set; }

    private void Start()
    {
        // Stored once, because DestoryBlock moves the score text up 32 units and Show has to move
        // it back each time.
        defaultScorePosition = scoreText.transform.localPosition;
    }

    public void SetPosition(TBBlock block = null)
    {
        if (block != null)
        {
            // The piece is moved under the cell and given the cell image's local position and
            // scale. This also restores the scale that DestoryBlock's shrink tween set to zero.
            blockObj.transform.SetParent(block.transform);
            blockObj.transform.localPosition = block.block.transform.localPosition;
            blockObj.transform.localScale = block.block.transform.localScale;
            blockObj.transform.SetAsLastSibling();

            transform.position = block.transform.position;
            transform.localScale = block.transform.localScale;
            transform.SetAsLastSibling();
        }
        else
        {
            // With no block, the piece goes back under this object and the whole effect is parked
            // at y 9999.
            blockObj.transform.SetParent(transform);
            blockObj.transform.localPosition = Vector3.zero;
            blockObj.transform.localScale = Vector3.one;

            transform.localPosition = new Vector3(0f, 9999f, 0f);
        }    
    }

    public bool Show(TBBlock block, float breakDelayTime = 0f)
    {
		if(block == null)
		{
			return false;
		}

        targetBlock = block;
        targetBomb = targetBlock.bombObj;

        if(targetBomb != null)
        {
            // Freezes the bomb's countdown while the cell breaks.
            targetBomb.isBreak = true;
        }

        SetBlockSprite(targetBlock.blockData.colorName);

        scoreText.transform.localPosition = defaultScorePosition;
        // The text starts at zero scale; OnScaleUpdate grows it. It shows only when the block has
        // a positive score.
        scoreText.transform.localScale = Vector2.zero;
        scoreText.gameObject.SetActive(block.Score > 0);
        scoreText.text = string.Format("{0}", block.Score);

        #region 점수 컬러값 설정

        Color scoreColor;
        // The cast is numeric, so a TBBlockColorName maps to whichever StageData.ColorName has the
        // same underlying value; unmatched values get white.
        switch ((StageData.ColorName)targetBlock.blockData.colorName)
        {
            case StageData.ColorName.Brown:
                scoreColor = new Color(204f / 255, 133f / 255, 30f / 255, 0);
                break;
            case StageData.ColorName.Pink:
                scoreColor = new Color(245f / 255, 45f / 255, 130f / 255, 0);
                break;
            case StageData.ColorName.Purple:
                scoreColor = new Color(251f / 255, 83f / 255, 241f / 255, 0);
                break;
            case StageData.ColorName.Mint:
                scoreColor = new Color(55f / 255, 245f / 255, 221f / 255, 0);
                break;
            case StageData.ColorName.Orange:
                scoreColor = new Color(254f / 255, 150f / 255, 48f / 255, 0);
                break;
            case StageData.ColorName.Green:
                scoreColor = new Color(22f / 255, 255f / 255, 77f / 255, 0);
                break;
            case StageData.ColorName.Blue:
                scoreColor = new Color(2f / 255, 133f / 255, 255f / 255, 0);
                break;
            case StageData.ColorName.Red:
                scoreColor = new Color(252f / 255, 52f / 255, 52f / 255, 0);
                break;
            case StageData.ColorName.Yellow:
                scoreColor = new Color(249f / 255, 240f / 255, 53f / 255, 0);
                break;
            default:
                scoreColor = new Color(255f / 255, 255f / 255, 255f / 255, 0);
                break;
        }
        // Every color has alpha 0, so the text stays invisible until the opacity tween fades it
        // in.
        scoreText.color = scoreColor;

        #endregion


        // When a bomb is present, the piece is not repositioned or toggled, because DestoryBlock
        // hands the visuals to the bomb's BreakBomb instead.
        if (block.bombObj == null)
        {
            SetPosition(targetBlock);

            blockObj.gameObject.SetActive(true);
            breakEffect.gameObject.SetActive(false);
        }
        
        isBreak = false;

        // A color missing from the dictionary leaves no sprite, so the piece stays fully
        // transparent.
        ApplyAlpha(blockObj.sprite != null ? 1f : 0f);

        if (TBGamePlay.instance.breakBlockPool.Contains(this))
        {
            TBGamePlay.instance.breakBlockPool.Remove(this);
        }

        if (!TBGamePlay.instance.activebreakBlocks.Contains(this))
        {
            TBGamePlay.instance.activebreakBlocks.Add(this);
        }

        // Called by name after breakDelayTime seconds.
        Invoke("DestoryBlock", breakDelayTime);

		return true;
    }

    public void Hide()
    {
        targetBlock = null;
        targetBomb = null;

        SetPosition();

        if (!TBGamePlay.instance.breakBlockPool.Contains(this))
        {
            TBGamePlay.instance.breakBlockPool.Add(this);
        }

        if (TBGamePlay.instance.activebreakBlocks.Contains(this))
        {
            TBGamePlay.instance.activebreakBlocks.Remove(this);
        }
    }


    public void SetBlockSprite(TBBlockColorName colorName)
    {
        this.colorName = colorName;
        ApplySprite();
    }

    public void ApplySprite()
    {
        // An unknown color becomes NONE with no sprite and alpha 0; otherwise the sprite is shown
        // at full alpha.
        if (TBBlockColors.instance.BlockColorDic.ContainsKey(colorName))
        {
            blockObj.sprite = TBBlockColors.instance.BlockColorDic[colorName].sprite;
            ApplyAlpha(1f);
        }
        else
        {
            colorName = TBBlockColorName.NONE;
            blockObj.sprite = null;
            ApplyAlpha(0f);
        }
    }

    public void ApplyAlpha(float alpha = 1f)
    {
        blockObj.color = new Color(blockObj.color.r, blockObj.color.g, blockObj.color.b, alpha);
    }
    public void DestoryBlock()
    {
        // The guard makes a second call do nothing until the next Show clears isBreak.
        if (!isBreak)
        {
            isBreak = true;

            if (targetBomb == null)
            {
                breakEffect.gameObject.SetActive(true);
                // The skin is the color name in lower case; for example, a color named Red selects
                // the skin "red".
                breakEffect.Skeleton.SetSkin(colorName.ToString().ToLower());
                if (scoreText.gameObject.activeSelf)
                {
                    // Timeline: the scale grows from 0.3 to 1.2 over 0.4 s while opacity rises
                    // from 0 to 1 in 0.1 s. After a 0.4 s delay, the text rises 32 units and fades
                    // to 0 over 0.6 s, ending at 1.0 s.
                    EGTweenExtentions.MoveTo(scoreText.gameObject, EGTween.Hash("position", new Vector3(defaultScorePosition.x, defaultScorePosition.y + 32f, defaultScorePosition.z), "delay", 0.4f, "time", 0.6f, "islocal", true));

                    EGTweenExtentions.ValueTo(scoreText.gameObject, EGTween.Hash(
                        "From", 0.3f,
                        "To", 1.2f,
                        "Time", 0.4f,
                        "onupdate", "OnScaleUpdate",
                        "onupdatetarget", this.gameObject, 
                        "ignoretimescale", false));

                    EGTweenExtentions.ValueTo(scoreText.gameObject, EGTween.Hash(
                        "From", 0,
                        "To", 1,
                        "Time", 0.1f,
                        "onupdate", "OnOpacityUpdate",
                        "onupdatetarget", this.gameObject,
                        "ignoretimescale", false));

                    EGTweenExtentions.ValueTo(scoreText.gameObject, EGTween.Hash(
                        "From", 1,
                        "To", 0,
                        "Time", 0.6f,
                        "delay", 0.4f,
                        "onupdate", "OnOpacityUpdate",
                        "onupdatetarget", this.gameObject,
                        "ignoretimescale", false));
                }
                // The piece shrinks to zero over 0.6 s.
                EGTween.ScaleTo(blockObj.gameObject, EGTween.Hash("x", 0, "y", 0, "time", 0.6f));

                var track = breakEffect.AnimationState.SetAnimation(0, string.Format("animation_{0}", Util.Rand(1, 3)), false);
                // Waiting at least 1 s lets the score tweens, which end at 0.4 + 0.6 = 1.0 s,
                // finish before Hide runs.
                Invoke("Hide", Mathf.Max(track.AnimationEnd, 1f));
            }
            else
            {
                // The bomb plays its own broken animation and schedules its own Hide, so this
                // object can return to the pool at once.
                targetBomb.BreakBomb();
                Hide();
            }
        }
    }

    /// <summary>
    /// Named as the update callback in DestoryBlock's scale tween; the null check covers a
    /// destroyed text object.
    /// </summary>
    void OnScaleUpdate(float scale)
    {
        if(scoreText != null)
        {
            scoreText.transform.localScale = Vector2.one * scale;
        }
    }
    /// <summary>
    /// Only alpha changes, so the color chosen in Show is kept.
    /// </summary>
    void OnOpacityUpdate(float Opacity)
    {
        if(scoreText != null)
        {
            scoreText.color = new Color(scoreText.color.r, scoreText.color.g, scoreText.color.b, Opacity);
        }    
    }
}
