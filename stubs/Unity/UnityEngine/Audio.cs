// Stand-in for the Unity engine, written for this project: audio as values kept. Nothing is
// played; a play is written to the log, and a source counts as playing for its clip's length.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal AudioMixer() { }

        public bool SetFloat(string name, float value) => true;
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
    }
}

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        public float length { get; internal set; }

        // a clip with no samples kept: its name and length only
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { m_Name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public sealed class AudioSource : Behaviour
    {
        bool m_Playing;
        float m_StartTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying =>
            m_Playing && clip != null && (loop || Time.unscaledTime < m_StartTime + clip.length);

        public void Play()
        {
            Debug.Log("[audio] play " + (clip != null ? clip.name : "(no clip)"));
            m_Playing = true;
            m_StartTime = Time.unscaledTime;
        }

        public void PlayOneShot(AudioClip clip) => Debug.Log("[audio] play one shot " + (clip != null ? clip.name : "(no clip)"));

        public void Stop() => m_Playing = false;
    }
}
