/*
 * A countdown bomb that sits on a TBBlock and moves between TBGamePlay.bombPool and activeBombs.
 * Show attaches it to a block, sets the count and moves it from the pool to the active list.
 * DecreaseCounter lowers the count unless isBreak is set, reports the new count to
 * TBGameDataManager, and switches to the warning animation below 4. Exploision and BreakBomb take
 * the bomb off the active list, play their animation and schedule Hide. Hide detaches the bomb
 * from its block, parks it off screen and returns it to the pool.
 */
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TBBomb : MonoBehaviour
{
    public SkeletonGraphic img_bomb;
    public Text txt_count;

    private int mCounter;
    public int Counter
    {
        get { return mCounter; }
        set
        {
            mCounter = value;
            // For example, 3 is shown in red rich text, while 4 is shown plain.
            if(value < 4)
            {
                txt_count.text = string.Format("<color=#ff0000ff>{0}</color>", value);
            }
            else
            {
                txt_count.text = string.Format("{0}", value);
            }
        }
    }

    /// <summary>
    /// Remembers which animation is playing, so it is changed only when the warning state flips.
    /// </summary>
    private bool isWarning = false;

    public bool isBreak
    {
        get;
        set;
    }

    public TBBlock parentBlock { get; private set; }

    /// <summary>
    /// Copies the block's world position and scale and draws last among its siblings. A null block
    /// only clears the parent.
    /// </summary>
    public void SetParent(TBBlock block)
    {
        parentBlock = block;

        if(block != null)
        {
            transform.position = block.transform.position;
            transform.localScale = block.transform.localScale;
            transform.SetAsLastSibling();
        }
    }

    public void Show(TBBlock block = null, int count = -1)
    {
        txt_count.gameObject.SetActive(true);

        if (block != null)
        {
            block.AttatchBomb(this);
            SetParent(block);
        }

        // Passing -1 keeps the current counter, which lets a pooled bomb keep its previous count.
        if (count != -1)
        {
            Counter = count;
        }

        isWarning = Counter < 4;

        img_bomb.AnimationState.SetAnimation(0, isWarning ? "warning" : "basic", true);

        ApplyAlpha(1f);

        // The Contains checks keep the bomb from being added twice or removed when absent, so a
        // repeated Show is harmless.
        if (TBGamePlay.instance.bombPool.Contains(this))
        {
            TBGamePlay.instance.bombPool.Remove(this);
        }

        if (!TBGamePlay.instance.activeBombs.Contains(this))
        {
            TBGamePlay.instance.activeBombs.Add(this);
        }

        // Cleared so a reused bomb counts down again.
        isBreak = false;
    }

    public void DecreaseCounter()
    {
        // TBBreakBlock.Show sets isBreak, which freezes the count once the cell is being broken.
        if (!isBreak)
        {
            Counter--;

            if(parentBlock != null)
            {
                TBGameDataManager.instance.createBombElement(parentBlock.blockData.rowId, parentBlock.blockData.columnId, Counter);
            }

            bool warning = Counter < 4;

            // The animation is changed only when the state flips. For example, 4 to 3 switches to
            // warning, while 3 to 2 leaves it alone.
            if(isWarning != warning)
            {
                isWarning = warning;
                img_bomb.AnimationState.SetAnimation(0, isWarning ? "warning" : "basic", true);
            }
        }
    }

    public void Exploision()
    {
        SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.item_bomb.ToString(), false);

        var track = img_bomb.AnimationState.SetAnimation(0, "boom", true);
        txt_count.gameObject.SetActive(false);

        if (TBGamePlay.instance.activeBombs.Contains(this))
        {
            TBGamePlay.instance.activeBombs.Remove(this);
        }

        // Hide is scheduled by the track's end time rather than by a completion event.
        Invoke("Hide", track.AnimationEnd);
    }

    public void BreakBomb()
    {
        var track = img_bomb.AnimationState.SetAnimation(0, "broken", true);
        txt_count.gameObject.SetActive(false);

        if (TBGamePlay.instance.activeBombs.Contains(this))
        {
            TBGamePlay.instance.activeBombs.Remove(this);
        }

        Invoke("Hide", track.AnimationEnd);
    }

    public void Hide()
    {
        if (parentBlock != null)
        {
            // RemoveBomb is called only while the block still points to this bomb, so a block that
            // already holds a different bomb keeps it.
            if(parentBlock.bombObj == this)
            {
                parentBlock.RemoveBomb();
            }

            parentBlock = null;
        }

        transform.localPosition = new Vector3(0f, 9999f, 0f);

        if (!TBGamePlay.instance.bombPool.Contains(this))
        {
            TBGamePlay.instance.bombPool.Add(this);
        }

        if (TBGamePlay.instance.activeBombs.Contains(this))
        {
            TBGamePlay.instance.activeBombs.Remove(this);
        }
    }

    public void ApplyAlpha(float alpha = 1f)
    {
        Color color = img_bomb.color;
        color.a = alpha;
        img_bomb.color = color;

        color = txt_count.color;
        color.a = alpha;
        txt_count.color = color;
    }

}
