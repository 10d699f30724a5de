// Stand-in for the Unity engine: audio. Clips are blank placeholders one second long; an AudioSource
// keeps its clip, volume and play state.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get { return 1f; } }

        internal static AudioClip Blank(string path)
        {
            return new AudioClip { name = path.Substring(path.LastIndexOf('/') + 1) };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip oneShot) { }
    }
}
