// Stand-in for UnityEngine's sound: AudioClip (none is made here: the scenes give their sources no clip) and
// AudioSource (holds its clip). Nothing is heard.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public float length => 0f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public void Play() { }
    }
}
