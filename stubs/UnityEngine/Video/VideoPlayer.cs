// Stand-in for UnityEngine.Video: a player that holds its clip and, while playing, reaches the clip's end after its length; nothing is shown.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        /// <summary>A blank clip lasts no time.</summary>
        public double length { get; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        private double _time;
        private int _stops;

        public VideoClip clip { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>The clip's time runs with the frames until its end, where the player stops and raises loopPointReached.</summary>
        public void Play()
        {
            if (isPlaying)
                return;
            isPlaying = true;
            var run = _stops;
            EngineLoop.Schedule(() => Advance(run));
        }

        public void Stop()
        {
            isPlaying = false;
            _time = 0;
            _stops++;
        }

        private void Advance(int run)
        {
            if (run != _stops || clip == null)
                return;
            _time += Time.unscaledDeltaTime;
            if (_time < clip.length)
            {
                EngineLoop.Schedule(() => Advance(run));
                return;
            }
            Stop();
            loopPointReached?.Invoke(this);
        }
    }
}
