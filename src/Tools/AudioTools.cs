/*
 * Null-tolerant wrappers over Unity audio calls; each returns whether it acted instead of
 * throwing, and the == null checks also catch destroyed Unity objects.
 */
using UnityEngine;

namespace EvmeRen.Tools;

public static class AudioTools {
    public static bool PlayOneShot(AudioSource source, AudioClip clip) {
        if (source == null || clip == null) {
            return false;
        }

        source.PlayOneShot(clip);
        return true;
    }

    public static bool Load(AudioClip clip) {
        // Only starts a load from the Unloaded state, so a clip that is already loading or loaded
        // yields false.
        return clip != null &&
               clip.loadState == AudioDataLoadState.Unloaded &&
               clip.LoadAudioData();
    }

    public static bool Unload(AudioClip clip) {
        return clip != null &&
               clip.loadState == AudioDataLoadState.Loaded &&
               clip.UnloadAudioData();
    }

    public static bool SwapClip(AudioSource source, AudioClip clip, bool play) {
        if (source == null) {
            return false;
        }

        // A null clip is still assigned, which clears the source; the result is true even when
        // nothing plays.
        source.clip = clip;

        if (play && clip != null) {
            source.Play();
        }

        return true;
    }
    
    public static bool Stop(AudioSource source, bool zeroVolume = false) {
        if (source == null) {
            return false;
        }

        if (zeroVolume) {
            source.volume = 0;
        }

        source.Stop();
        return true;
    }

    /// <summary>
    /// The flag comes before params, so it must be given first; the count skips null entries, e.g.
    /// three sources with one null returns 2.
    /// </summary>
    public static int StopMany(bool zeroVolume = false, params AudioSource[] sources) {
        if (sources == null) {
            return 0;
        }

        int stopped = 0;

        for (int i = 0; i < sources.Length; i++) {
            if (Stop(sources[i], zeroVolume)) {
                stopped++;
            }
        }

        return stopped;
    }
}
