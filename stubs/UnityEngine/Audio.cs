// Stand-in for UnityEngine.AudioSource and AudioClip: the source keeps its settings; nothing sounds.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}
