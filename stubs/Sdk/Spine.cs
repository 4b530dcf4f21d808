// Stand-in for the Spine runtime (spine-csharp and spine-unity): SkeletonGraphic, its AnimationState
// and TrackEntry, Skeleton.SetSkin, SkeletonDataAsset and BoneFollowerGraphic. It draws nothing; it
// keeps what each track plays and moves a non-looping entry on to its queued next one when its
// length has run out in game time. The skeleton's name and animation lengths come from the skeleton
// data asset, a JSON .asset file under Resources:
// { "skeletonName": "fat_01", "animations": [ { "name": "hit", "length": 0.8 } ] }; an animation it
// does not list lasts SkeletonDataAsset.DefaultLength seconds. Host.Dump shows a SkeletonGraphic as
// its skeleton's name and track 0's animation.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class Animation
    {
        // spine-csharp keeps the name in a lower-case field that scripts compiled with the runtime read too.
        public string name;
        public float duration;

        public Animation(string name, float duration)
        {
            this.name = name;
            this.duration = duration;
        }

        public string Name { get { return name; } }
    }

    public class TrackEntry
    {
        internal Animation animation;
        public bool loop;
        internal TrackEntry next;
        internal float delay;
        internal float trackTime;

        public Animation Animation { get { return animation; } }
        public bool Loop { get { return loop; } }
        public float AnimationEnd { get { return animation.duration; } }
        public TrackEntry Next { get { return next; } }
    }

    public class Skeleton
    {
        public void SetSkin(string skinName)
        {
        }
    }

    public class AnimationState
    {
        readonly Spine.Unity.SkeletonDataAsset data;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(Spine.Unity.SkeletonDataAsset data)
        {
            this.data = data;
        }

        /// <summary>Plays the animation on the track at once; anything queued there is dropped.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            while (tracks.Count <= trackIndex)
            {
                tracks.Add(null);
            }
            TrackEntry entry = NewEntry(animationName, loop, 0f);
            tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>Queues the animation after the last one of the track; delay is counted from
        /// that one's end. On an empty track it plays at once.</summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                return SetAnimation(trackIndex, animationName, loop);
            }
            while (last.next != null)
            {
                last = last.next;
            }
            last.next = NewEntry(animationName, loop, delay);
            return last.next;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        internal void Update(float deltaTime)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null)
                {
                    continue;
                }
                entry.trackTime += deltaTime;
                while (entry.next != null && !entry.loop && entry.trackTime >= entry.AnimationEnd + entry.next.delay)
                {
                    float over = entry.trackTime - (entry.AnimationEnd + entry.next.delay);
                    entry = entry.next;
                    entry.trackTime = over;
                }
                tracks[i] = entry;
            }
        }

        TrackEntry NewEntry(string animationName, bool loop, float delay)
        {
            float length = data != null ? data.GetLength(animationName) : Spine.Unity.SkeletonDataAsset.DefaultLength;
            return new TrackEntry { animation = new Animation(animationName, length), loop = loop, delay = delay };
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        public const float DefaultLength = 1f;

        [Serializable]
        public class AnimationLength
        {
            public string name;
            public float length;
        }

        public string skeletonName;
        public List<AnimationLength> animations = new List<AnimationLength>();

        public float GetLength(string animationName)
        {
            AnimationLength found = animations.Find(a => a.name == animationName);
            return found != null ? found.length : DefaultLength;
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string startingAnimation;
        public bool startingLoop;

        AnimationState state;
        Skeleton skeleton;

        public AnimationState AnimationState { get { Initialize(false); return state; } }
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

        void Awake()
        {
            Initialize(false);
        }

        void Update()
        {
            if (state != null)
            {
                state.Update(Time.deltaTime);
            }
        }

        internal override string Describe()
        {
            TrackEntry current = state != null ? state.GetCurrent(0) : null;
            return "SkeletonGraphic(" + (skeletonDataAsset != null ? skeletonDataAsset.skeletonName : "none")
                + (current != null ? " " + current.Animation.Name : "") + " a=" + Alpha() + ")";
        }

        public void Clear()
        {
            state = null;
            skeleton = null;
        }

        /// <summary>Builds the skeleton and its animation state from skeletonDataAsset and starts
        /// startingAnimation on track 0; without overwrite an initialized graphic is kept.</summary>
        public void Initialize(bool overwrite)
        {
            if (state != null && !overwrite)
            {
                return;
            }
            skeleton = new Skeleton();
            state = new AnimationState(skeletonDataAsset);
            if (!string.IsNullOrEmpty(startingAnimation))
            {
                state.SetAnimation(0, startingAnimation, startingLoop);
            }
        }
    }

    /// <summary>Makes its object follow a bone of a SkeletonGraphic. The stand-in skeleton has no
    /// bones, so the object stays where it is placed.</summary>
    public class BoneFollowerGraphic : MonoBehaviour
    {
        public SkeletonGraphic SkeletonGraphic;
        public string boneName;
        public bool followBoneRotation;
        public bool followLocalScale;
        public bool followSkeletonFlip;
    }
}
