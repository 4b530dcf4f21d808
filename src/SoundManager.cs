using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the sound effects. A sound's clip is Resources "Sound/{name}"; one-shots share one
/// AudioSource, and each looping sound gets an AudioSource of its own so StopSound and
/// isActiveSound can find it by name.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    public enum SoundType
    {
        SFX
    }

    /// <summary>
    /// The names are the clip names; none is the inspector fields' "no sound".
    /// </summary>
    public enum SFXName
    {
        none,
        btn_main,
        btn_buy,
        btn_fail,
        select_pat,
        coin,
        score,
        highscore,
        stage_end,
        stage_highscore,
        countdown,
        survival_start,
        last_5sec,
        item_timer,
        item_bomb,
        item_block_bomb,
        hit_block,
        dog_hit,
        dog_end,
        croco_end,
        duck_end,
        pat_voice,
        block_start,
        block_end,
        block_bomb,
        voice_perfect,
        voice_ohyes,
        voice_gameover
    }

    private AudioSource m_oneShotSource;
    private Dictionary<string, AudioSource> m_loopSources = new Dictionary<string, AudioSource>();
    private Dictionary<string, AudioClip> m_clips = new Dictionary<string, AudioClip>();

    void Awake()
    {
        instance = this;
        m_oneShotSource = gameObject.AddComponent<AudioSource>();
    }

    public void PlayUISound(SoundType type, string name, bool loop = false)
    {
        Play(name, loop);
    }

    public void PlaySound(SoundType type, string name, bool loop = false)
    {
        Play(name, loop);
    }

    public void StopSound(SoundType type, string name)
    {
        AudioSource source;
        if (m_loopSources.TryGetValue(name, out source))
        {
            source.Stop();
        }
    }

    /// <summary>
    /// True while the looping sound of that name plays; one-shots are not tracked.
    /// </summary>
    public bool isActiveSound(SoundType type, string name)
    {
        AudioSource source;
        return m_loopSources.TryGetValue(name, out source) && source.isPlaying;
    }

    private void Play(string name, bool loop)
    {
        AudioClip clip;
        if (!m_clips.TryGetValue(name, out clip))
        {
            clip = Resources.Load<AudioClip>("Sound/" + name);
            m_clips.Add(name, clip);
        }

        if (clip == null)
        {
            return;
        }

        if (loop)
        {
            AudioSource source;
            if (!m_loopSources.TryGetValue(name, out source))
            {
                source = gameObject.AddComponent<AudioSource>();
                m_loopSources.Add(name, source);
            }

            source.clip = clip;
            source.loop = true;
            source.Play();
        }
        else
        {
            m_oneShotSource.PlayOneShot(clip);
        }
    }
}
