/*
 * Keeps a SkeletonGraphic showing either the selected or the equipped cat, swapping its skeleton
 * data when CatTable raises OnSelectCat or OnEquipCat. isSelectModel decides which of the two
 * events an instance reacts to; the other handler returns at once. Listeners are attached while
 * the component is enabled, and m_attatched keeps them from being added or removed twice. On a
 * swap the current track-0 animation, its loop flag and any queued next animation carry over to
 * the new skeleton.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

public class CatModelLoader : MonoBehaviour
{
    public SkeletonGraphic target;
    public bool isSelectModel = false;

    private bool m_attatched = false;

    // Use this for initialization
    void Start ()
    {
        SetEventListener(true);

        if(isSelectModel == true)
        {
            CatTable_OnSelectCat();
        }
        else
        {
            CatTable_OnEquipCat();
        }
    }

    public void Refresh()
    {
        if (isSelectModel == true)
        {
            CatTable_OnSelectCat();
        }
        else
        {
            CatTable_OnEquipCat();
        }
    }

    private void OnEnable()
    {
        SetEventListener(true);
    }

    private void OnDisable()
    {
        SetEventListener(false);
    }

    /// <summary>
    /// Start and OnEnable both ask to attach; the flag turns the second call into a no-op, so each
    /// handler is subscribed once.
    /// </summary>
    public void SetEventListener(bool attatch)
    {
        if (m_attatched != attatch)
        {
            if (attatch == true)
            {
                CatTable.OnEquipCat += CatTable_OnEquipCat;
                CatTable.OnSelectCat += CatTable_OnSelectCat;
            }
            else
            {
                CatTable.OnEquipCat -= CatTable_OnEquipCat;
                CatTable.OnSelectCat -= CatTable_OnSelectCat;
            }
            m_attatched = attatch;
        }
    }

    private void CatTable_OnSelectCat()
    {
        if (CatTable.selectCat == null)
        {
            return;
        }

        if(isSelectModel == false)
        {
            return;
        }

        // Read before the skeleton is replaced, because Clear and Initialize rebuild the animation
        // state.
        TrackEntry current = target.AnimationState.GetCurrent(0);
        string animationName = current.Animation.Name;
        bool loop = current.Loop;
        target.skeletonDataAsset = CatTable.selectCat.skeletonData;
        target.Clear();
        // Starting animation and loop are copied so the rebuilt skeleton begins on the same
        // animation as before.
        target.startingAnimation = animationName;
        target.startingLoop = loop;
        target.Initialize(true);
        target.gameObject.SetActive(false);
        target.gameObject.SetActive(true);

        target.AnimationState.SetAnimation(0, animationName, loop);
        if (current.Next != null)
        {
            // Re-queues the animation that was queued next, with no delay.
            target.AnimationState.AddAnimation(0, current.Next.Animation.name, current.Next.loop, 0f);
        }
    }

    /// <summary>
    /// Mirrors CatTable_OnSelectCat for the equipped cat.
    /// </summary>
    private void CatTable_OnEquipCat()
    {
        if (CatTable.equipCat == null)
        {
            return;
        }

        if (isSelectModel == true)
        {
            return;
        }

        TrackEntry current = target.AnimationState.GetCurrent(0);
        string animationName = current.Animation.Name;
        bool loop = current.Loop;
        target.skeletonDataAsset = CatTable.equipCat.skeletonData;
        target.Clear();
        target.startingAnimation = animationName;
        target.startingLoop = loop;
        target.Initialize(true);
        target.gameObject.SetActive(false);
        target.gameObject.SetActive(true);

        target.AnimationState.SetAnimation(0, animationName, loop);
        if (current.Next != null)
        {
            target.AnimationState.AddAnimation(0, current.Next.Animation.name, current.Next.loop, 0f);
        }
    }
}
