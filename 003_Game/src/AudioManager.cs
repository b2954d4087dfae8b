/*
 * Plays audio clips through one non-spatial AudioSource per sound context, created as child
 * objects when the singleton wakes. Callers use the static PlaySound, which forwards to the
 * instance. Nothing plays when the clip is null or the player options mute ambience.
 */
using Game;
using UnityCommon.Singleton;
using UnityEngine;

public class AudioManager : SingletonBehaviour<AudioManager> {

    public enum SoundContext
    {
        ANY = 0,
        MENU = 1,
        ENTITY = 2,
    }

    private AudioSource[] audioSources;
    /// <summary>
    /// Order must match the SoundContext values, because the enum is cast to an index into
    /// audioSources; ANY (0) maps to "Any".
    /// </summary>
    private string[] ContextNames = new string[] { "Any", "Menu", "Entity" };

    private void Awake()
    {
        audioSources = new AudioSource[ContextNames.Length];
        for (int i = 0; i < ContextNames.Length; i++)
        {
            GameObject sourceObject = new GameObject("AudioSource" + ContextNames[i]);
            sourceObject.transform.SetParent(transform);
            AudioSource source = sourceObject.AddComponent<AudioSource>();
            // A spatial blend of zero makes the source fully 2D, so volume does not depend on
            // listener position.
            source.spatialBlend = 0f;
            audioSources[i] = source;
        }
    }

    private void playOnce(AudioClip clip, SoundContext context = SoundContext.ANY)
    {
        if (clip != null && CanPlaySound())
        {
            switch (context)
            {
                // PlayOneShot lets several clips overlap on the shared source.
                case SoundContext.ANY:
                    audioSources[(int)context].PlayOneShot(clip, 1f);
                    break;
                case SoundContext.MENU:
                // These contexts play one clip at a time: a new request cuts off whatever that
                // source was already playing.
                case SoundContext.ENTITY:
                    AudioSource source = audioSources[(int)context];
                    if (source.isPlaying)
                    {
                        source.Stop();
                    }
                    source.clip = clip;
                    source.Play();
                    break;
            }
        }
    }

    public static void PlaySound(AudioClip clip, SoundContext context = SoundContext.ANY)
    {
        Instance.playOnce(clip, context);
    }

    /// <summary>
    /// The ambience mute option gates every context, not only ambient sounds.
    /// </summary>
    private static bool CanPlaySound()
    {
        return !GameServerState.Instance.getPlayerOptions().MuteAmbience;
    }
}
