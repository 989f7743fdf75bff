// Stand-in for the Unity engine's audio (a host program, not rebuilt): sources and clips keep
// their state; no sound is made.
namespace UnityEngine;

public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

public class AudioClip : Object {
    public AudioDataLoadState loadState { get; private set; }

    public bool LoadAudioData() {
        loadState = AudioDataLoadState.Loaded;
        return true;
    }

    public bool UnloadAudioData() {
        loadState = AudioDataLoadState.Unloaded;
        return true;
    }
}

public class AudioSource : Behaviour {
    public AudioClip clip { get; set; }

    public float volume { get; set; } = 1f;

    public bool isPlaying { get; private set; }

    public void Play() {
        isPlaying = clip != null;
    }

    public void PlayOneShot(AudioClip oneShot) {
        isPlaying = true;
    }

    public void Stop() {
        isPlaying = false;
    }
}
