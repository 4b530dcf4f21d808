/*
 * Runs the tray of piece groups: the falling drop piece, a draggable copy of it, the next preview,
 * and the piece that just hit bottom. Piece types come from suggestedObjects, a shuffled queue
 * built from stage probabilities and saved with currentIndex in the game document, so a resumed
 * game continues the same sequence. UpdateDropBlock is fed frame time to lower the drop piece.
 * When it lands, HitBlock moves it to the hit area and applies a penalty; after a short delay
 * OnPlacingBlock promotes the preview. Cat and dog Spine animations and sounds react to placing
 * and hitting.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Spine;
using UnityEngine.UI;
using System.Text;

public class TBBlockTrayManager : MonoBehaviour
{
    public static TBBlockTrayManager instance;

    /// <summary>
    /// Prefabs indexed by piece type; every value in suggestedObjects must be a valid index here.
    /// </summary>
    public List<Transform> blockGroupPool;
    int currentIndex = 0;
    /// <summary>
    /// Queue of piece types; currentIndex points at the current piece and currentIndex+1 at the
    /// preview.
    /// </summary>
    List<int> suggestedObjects = new List<int>();

    float m_blockDropTime = 0;
    /// <summary>
    /// Seconds for a full fall, kept between 3 and 8 by the setter.
    /// </summary>
    public float blockDropTime { get { return m_blockDropTime; } private set { m_blockDropTime = Mathf.Clamp(value, 3, 8); } }
    /// <summary>
    /// Elapsed fall time of the current drop piece; reset on each placement.
    /// </summary>
    public float blockDropTimer { get; private set; } = 0;
    public TBBlockGroup nextBlock { get; private set; } = null;
    public TBBlockGroup dropBlock { get; private set; } = null;
    public TBBlockGroup dragBlock { get; private set; } = null;
    public TBBlockGroup hitBlock { get; private set; } = null;

    public Transform nextBlockArea;
    public Transform dropBlockArea;
    public Transform dragBlockArea;
    public Transform hitBlockArea;
    /// <summary>
    /// Total travel of the drop piece; UpdateDropBlock centers it so it moves from -dropDistance/2
    /// to +dropDistance/2.
    /// </summary>
    public float dropDistance = -700f;

    public SkeletonGraphic cat;
    public SkeletonGraphic dog;
    public SkeletonGraphic hitEffect;
    public GameObject slowObj;
    public Text txt_slowTimer;
    float m_slowTimer = 0;
    public float slowTimer
    {
        get { return m_slowTimer; }
        // Capped at 60, so at most two 30-second SlowBlock boosts stack.
        private set { m_slowTimer = Mathf.Clamp(value, 0, 60); }
    }
    public bool isSlow { get { return m_slowTimer > 0; } }

    int m_dogType = 1; //0:dog, 1:wolf,, 2:croco, 3:duck
    bool mPlayWarningSound = false;

    void Awake()
    {
        if (instance == null)
            instance = this;
    }

    void Start()
    {
        // Adds a bone follower once so the hit area tracks the block bone of the hit effect
        // skeleton, including rotation, scale and flip.
        if (hitBlockArea != null && hitBlockArea.GetComponent<BoneFollowerGraphic>() == null)
        {
            BoneFollowerGraphic hitEffectBone = hitBlockArea.gameObject.AddComponent<BoneFollowerGraphic>();
            hitEffectBone.SkeletonGraphic = hitEffect;
            hitEffectBone.boneName = "block";
            hitEffectBone.followBoneRotation = true;
            hitEffectBone.followLocalScale = true;
            hitEffectBone.followSkeletonFlip = true;
        }
    }

    public void startGame()
    {
        RefreshDog();
        // Loads the saved queue, or builds and saves a fresh one if none is saved, before any
        // piece is created.
        RefreshSuggestedObject();
        blockDropTime = 8;
        blockDropTimer = 0;
        mPlayWarningSound = false;

        slowTimer = 0;

        // Pieces left from an earlier round are destroyed before new ones are made.
        if (dropBlock != null)
        {
            DestroyImmediate(dropBlock.gameObject);
        }
        if (dragBlock != null)
        {
            DestroyImmediate(dragBlock.gameObject);
        }
        if (nextBlock != null)
        {
            DestroyImmediate(nextBlock.gameObject);
        }

        // Pieces are created only when the help flag is zero; otherwise the tray stays empty.
        if (TBGameDataManager.instance.isHelpRunning == 0)
        {
            // Drop and drag pieces both use the current queue entry; the preview uses the one
            // after it.
            dropBlock = Instantiate(blockGroupPool[GetCurrentBlock()].gameObject).GetComponent<TBBlockGroup>();
            dragBlock = Instantiate(blockGroupPool[GetCurrentBlock()].gameObject).GetComponent<TBBlockGroup>();
            dropBlock.groupType = GetCurrentBlock();
            dragBlock.groupType = GetCurrentBlock();
            dropBlock.SetArea(dropBlockArea, TBBlockGroupArea.DropArea);
            dragBlock.SetArea(dragBlockArea, TBBlockGroupArea.DragArea);
            nextBlock = Instantiate(blockGroupPool[GetNextBlock()].gameObject).GetComponent<TBBlockGroup>();
            nextBlock.groupType = GetNextBlock();
            nextBlock.SetArea(nextBlockArea, TBBlockGroupArea.NextArea);

            // The drop timers saved on the "dropBlock" element come back with the round.
            if (TBGameDataManager.instance.GameDoc.Root.Element("dropBlock") != null)
            {
                blockDropTime = float.Parse( TBGameDataManager.instance.GameDoc.Root.Element("dropBlock").Attribute("time").Value );
                blockDropTimer = float.Parse(TBGameDataManager.instance.GameDoc.Root.Element("dropBlock").Attribute("timer").Value);
                slowTimer = float.Parse(TBGameDataManager.instance.GameDoc.Root.Element("dropBlock").Attribute("slowTimer").Value);
            }
        }

        // Called with zero time so the drop piece takes its restored height and the slow indicator
        // matches slowTimer without advancing either.
        UpdateDropBlock();
        IdleCat();
        IdleDog();
    }

    public void IncreaseDropSpeed()
    {
        // From the starting 8 seconds it takes 125 calls to reach the 3-second floor.
        blockDropTime -= 0.04f;
    }

    public void ResetGame()
    {
        mPlayWarningSound = false;
    }

    public TBBlockGroup PutUpBlockGroup()
    {
        return dragBlock;
    }

    public void PutDownBlockGroup()
    {
        // Parks the drag copy far off at y 9999 instead of destroying it, so the same object can
        // be handed out again.
        dragBlock.transform.localPosition = new Vector3(0, 9999f, 0);
    }

    int GetCurrentBlock()
    {
        // Running past the end of the queue extends it, keeping the unused tail.
        if (currentIndex >= suggestedObjects.Count)
        {
            RefreshSuggestedObject(false);
        }
        return suggestedObjects[currentIndex];
    }

    int GetNextBlock()
    {
        // The preview needs one entry beyond the current one, so the extension triggers one step
        // earlier.
        if ((currentIndex + 1) >= suggestedObjects.Count)
        {
            RefreshSuggestedObject(false);
        }
        return suggestedObjects[currentIndex + 1];
    }

    /// <summary>
    /// With isLoad true the saved list is used if non-empty; with false the saved list is ignored
    /// and the queue is extended.
    /// </summary>
    void RefreshSuggestedObject(bool isLoad = true)
    {
        StringBuilder nextBlockList;
        if (isLoad)
        {
            nextBlockList = new StringBuilder(TBGameDataManager.instance.GameDoc.Root.Element("suggestedObject").Attribute("objectList").Value);
        }
        else
        {
            nextBlockList = new StringBuilder();
        }

        if (!string.IsNullOrEmpty(nextBlockList.ToString()))
        {
            suggestedObjects.Clear();
            // The saved index is restored with the list so a resumed game picks up the same piece.
            currentIndex = (int)TBGameDataManager.instance.GameDoc.Root.Element("suggestedObject").Attribute("currentIndex");
            string[] _nextBlocklist = nextBlockList.ToString().Split('/');
            for (int i = 0; i < _nextBlocklist.Length; i++)
            {
                suggestedObjects.Add(int.Parse(_nextBlocklist[i]));
            }
        }
        else
        {
            List<int> _suggestedObjects = new List<int>();

            //현재 사용중인것은 유지하고 다음 것 부터만 셋팅.
            if (!isLoad)
            {
                // Keeps the current and later entries, so pieces already shown do not change when
                // the queue is extended.
                for (int i = currentIndex; i < suggestedObjects.Count; i++)
                {
                    _suggestedObjects.Add(suggestedObjects[i]);
                }
            }
            suggestedObjects.Clear();
            currentIndex = 0;

            // Each type i is added as many times as its probability entry gives; counts of 2 and 1
            // yield 0,0,1 before shuffling.
            for (int i = 0; i < StageTable.currentStage.blockProbability.probabilitys.Count; i++)
            {
                for (int j = 0; j < StageTable.currentStage.blockProbability.probabilitys[i].Get(); j++)
                {
                    suggestedObjects.Add(i);
                }
            }
            ShuffleGenericList(suggestedObjects);
            _suggestedObjects.AddRange(suggestedObjects);
            // Kept entries come first, then the new shuffled batch; currentIndex is 0, so it
            // points at the first kept entry.
            suggestedObjects = _suggestedObjects;

            // Serialized as slash-separated types, such as 1/0/0, the same form the load branch
            // splits.
            for (int i = 0; i < suggestedObjects.Count; i++)
            {
                if (i != 0)
                    nextBlockList.Append('/');
                nextBlockList.Append(suggestedObjects[i].ToString());
            }
            TBGameDataManager.instance.SaveSuggestedIndex(currentIndex);
            TBGameDataManager.instance.SaveSuggestedObject(nextBlockList.ToString());
        }
    }

    public void ShuffleGenericList<T>(List<T> list)
    {
        System.Random rng = new System.Random();
        int n = list.Count;
        // Fisher-Yates: each pass swaps the last unshuffled slot with a random slot at or before
        // it.
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public TBBlockGroup GetRandomBlock()
    {
        // Picks from the whole queue, not from currentIndex, so the type follows the stage mix
        // without consuming a turn.
        int _rand = Random.Range(0, suggestedObjects.Count);
        GameObject _go = Instantiate(blockGroupPool[suggestedObjects[_rand]].gameObject);
        TBBlockGroup blockGroup = _go.GetComponent<TBBlockGroup>();
        blockGroup.groupType = suggestedObjects[_rand];

        return blockGroup;
    }

    public void OnPlacingBlock()
    {
        //현재블럭을 다 사용하고 다음블럭으로 대체한다.
        if (dropBlock != null)
        {
            DestroyImmediate(dropBlock.gameObject);
        }
        if (dragBlock != null)
        {
            DestroyImmediate(dragBlock.gameObject);
        }

        // The preview normally exists; this builds one from the queue if it is missing.
        if (nextBlock == null)
        {
            nextBlock = Instantiate(blockGroupPool[GetNextBlock()].gameObject).GetComponent<TBBlockGroup>();
            nextBlock.groupType = GetNextBlock();
        }

        // The preview object itself becomes the falling piece, and the drag piece is a clone of
        // it.
        dropBlock = nextBlock;
        dragBlock = Instantiate(nextBlock.gameObject).GetComponent<TBBlockGroup>();
        dropBlock.SetArea(dropBlockArea, TBBlockGroupArea.DropArea);
        dragBlock.SetArea(dragBlockArea, TBBlockGroupArea.DragArea);
        // Advanced only after the old preview is promoted, so GetNextBlock now reads the entry
        // after it.
        currentIndex++;

        nextBlock = Instantiate(blockGroupPool[GetNextBlock()].gameObject).GetComponent<TBBlockGroup>();
        nextBlock.groupType = GetNextBlock();
        nextBlock.SetArea(nextBlockArea, TBBlockGroupArea.NextArea);

        // A new piece starts from the top with its warning armed again.
        blockDropTimer = 0;
        mPlayWarningSound = false;
        ActionCat();
        UpdateDropBlock();

        // Only the index is saved here; the list itself is saved when it is rebuilt.
        TBGameDataManager.instance.SaveSuggestedIndex(currentIndex);
    }



    public void UpdateDropBlock(float deltaTime = 0f)
    {
        // The slow countdown uses real frame time, and the fall time is then halved while slow is
        // on.
        if (isSlow)
            slowTimer -= deltaTime;

        if (isSlow)
        {
            if (!slowObj.activeSelf)
                slowObj.SetActive(true);
            txt_slowTimer.text = string.Format("{0:0.00}", slowTimer);
            deltaTime *= 0.5f;
        }
        else
        {
            if (slowObj.activeSelf)
                slowObj.SetActive(false);
        }

        // Without a drop piece only the slow indicator is updated.
        if (dropBlock == null)
            return;

        // The equipped cat's speed buff slows the fall by that percent: a buff of 20 multiplies
        // time by 0.8.
        deltaTime *= (100f - CatTable.equipCat.buff_speed) / 100f;

        blockDropTimer += deltaTime;
        // Fall progress from 0 to 1; with an 8-second drop time and 6 seconds elapsed it is 0.75,
        // past the 0.7 warning point.
        float yPos = Mathf.Clamp01(blockDropTimer / blockDropTime);

        if (yPos > 0.7f && !mPlayWarningSound)
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.last_5sec.ToString());
            mPlayWarningSound = true;
        }

        // With dropDistance -700 the piece sits at y 350 at progress 0 and at y -350 at progress
        // 1.
        dropBlock.cachedRectTrans.anchoredPosition3D = new Vector3(0, dropDistance * yPos - dropDistance * 0.5f, 0);

        // Exact comparison holds because Clamp01 returns 1 once the timer reaches the drop time.
        if (yPos == 1)
        {
            HitBlock();
        }
    }

    public void SlowBlock()
    {
        slowTimer += 30;
        SoundManager.instance.PlaySound(SoundManager.SoundType.SFX, SoundManager.SFXName.item_timer.ToString());
        UpdateDropBlock();
    }

    public void NextBlock()
    {
        OnPlacingBlock();
    }

    public void HitBlock()
    {
        // An earlier hit piece that is still visible is removed before it is replaced.
        if (hitBlock != null)
        {
            DestroyImmediate(hitBlock.gameObject);
        }

        hitBlock = dropBlock;
        hitBlock.SetArea(hitBlockArea, TBBlockGroupArea.HitArea);
        // Clearing dropBlock stops UpdateDropBlock from moving it further.
        dropBlock = null;
        TBGamePlay.instance.SpawnRandomBlock();

        TBGamePlay.instance.SetTimer(-5);

        // Restarting by name cancels a pending sequence from an earlier hit.
        StopCoroutine("_HitBlock");
        StartCoroutine("_HitBlock");
    }

    IEnumerator _HitBlock()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.hit_block.ToString());

        TrackEntry track = hitEffect.AnimationState.SetAnimation(0, "hit_" + Util.Rand(1, 3), false);
        hitBlock.AlphaAnimateHide();
        HitDog();
        HitCat();

        // The short wait lets the hit animation play before the next piece is promoted and game
        // over is checked.
        yield return new WaitForSeconds(0.2f);

        TBGamePlay.instance.DecreaseMoveCount();
        OnPlacingBlock();
        TBGamePlay.instance.CheckStageGameOver();
        TBGamePlay.instance.CheckForRestObjectPlacing();

        // Waits out the rest of the hit animation before removing the hit piece.
        yield return new WaitForSeconds(track.AnimationEnd - 0.2f);

        if (hitBlock != null)
        {
            DestroyImmediate(hitBlock.gameObject);
        }
        hitBlock = null;
    }

    public void HitDog()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.dog_hit.ToString());
        dog.AnimationState.SetAnimation(0, "hit", false);
        dog.AnimationState.AddAnimation(0, "idle", true, 0);
    }

    public void RefreshDog()
    {
        int stageId = StageTable.currentStageID;
        string dogName = "dog";
        // In stage mode the animal changes every 20 stages and cycles through four: stage 45 gives
        // 2, and stage 85 gives 0.
        m_dogType = (TBGamePlay.GamePlayMode == TBGameMode.stage) ? Mathf.FloorToInt(stageId / 20) % 4 : Util.Rand(0, 3);
        switch (m_dogType)
        {
            case 0:
                dogName = "dog";
                break;
            case 1:
                dogName = "wolf";
                break;
            case 2:
                dogName = "croco";
                break;
            case 3:
                dogName = "duck";
                break;
        }

        // Each animal's skeleton is loaded from Resources by its folder name.
        SkeletonDataAsset dogSkeleton = (SkeletonDataAsset)Resources.Load(dogName + "/skeleton_SkeletonData", typeof(SkeletonDataAsset));
        // Reinitializes only when the animal changed; switching the object off and on runs its
        // disable and enable handlers so the graphic picks up the new skeleton.
        if (dog.skeletonDataAsset != dogSkeleton)
        {
            dog.skeletonDataAsset = dogSkeleton;
            dog.Clear();
            dog.Initialize(true);

            dog.gameObject.SetActive(false);
            dog.gameObject.SetActive(true);
        }
    }


    public void IdleDog()
    {
        dog.AnimationState.SetAnimation(0, "idle", true);
    }

    public void AngryDog()
    {
        dog.AnimationState.SetAnimation(0, "angry", true);
        // Restarted by name so the three-sound sequence does not overlap a previous one.
        StopCoroutine("_AngryDogSound");
        StartCoroutine("_AngryDogSound");
    }

    IEnumerator _AngryDogSound()
    {
        int stageId = StageTable.currentStageID;
        string soundName = SoundManager.SFXName.dog_end.ToString();
        // Dog and wolf share the same sound.
        switch (m_dogType)
        {
            case 0:
                soundName = SoundManager.SFXName.dog_end.ToString();
                break;
            case 1:
                soundName = SoundManager.SFXName.dog_end.ToString();
                break;
            case 2:
                soundName = SoundManager.SFXName.croco_end.ToString();
                break;
            case 3:
                soundName = SoundManager.SFXName.duck_end.ToString();
                break;
        }

        for (int i = 0; i < 3; i++)
        {
            SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, soundName);
            yield return new WaitForSeconds(0.3f);
        }
    }

    public void ActionCat()
    {
        SoundManager.instance.PlayUISound(SoundManager.SoundType.SFX, SoundManager.SFXName.pat_voice.ToString());
        // The one-shot action is queued to fall back to the idle loop when it ends.
        cat.AnimationState.SetAnimation(0, "ingame_action", false);
        cat.AnimationState.AddAnimation(0, "ingame_idle", true, 0);
    }

    public void IdleCat()
    {
        cat.AnimationState.SetAnimation(0, "ingame_idle", true);
    }

    public void HitCat()
    {
        cat.AnimationState.SetAnimation(0, "ingame_hit", false);
        cat.AnimationState.AddAnimation(0, "ingame_idle", true, 0);
    }
}
