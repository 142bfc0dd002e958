// Stand-in for UnityEngine's sound: AudioClip (a length, from AudioClip.Create) and AudioSource (holds its
// settings; isPlaying follows game time over the clip's length). Nothing is heard.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        private bool m_playing, m_paused;
        private float m_startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying => m_playing && !m_paused && clip != null
            && (loop || (Time.time - m_startedAt) * Mathf.Abs(pitch) < clip.length);

        public void Play()
        {
            m_playing = clip != null;
            m_paused = false;
            m_startedAt = Time.time;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
        public void Stop() => m_playing = m_paused = false;
        public void Pause() => m_paused = m_playing;
    }
}
