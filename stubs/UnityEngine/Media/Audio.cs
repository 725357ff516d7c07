// Stand-in for Unity's UnityEngine.AudioClip and AudioSource: no sound; a playing source runs its clip for the clip's
// length of virtual time (unscaled, as Unity's audio ignores timeScale), then stops, or starts over while loop is set.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        internal static AudioClip Blank(string name) => new AudioClip { name = name, length = 1f };
    }

    public class AudioSource : Behaviour
    {
        private bool playing, paused, ticking;
        private float delay;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; private set; }
        public bool isPlaying => playing && !paused;

        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            if (clip == null) { return; }
            // Play after Pause goes on from where it was paused.
            if (!paused) { time = 0f; }
            this.delay = delay;
            playing = true;
            paused = false;
            if (ticking) { return; }
            ticking = true;
            EngineHost.AddFrameCallback(Tick);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            time = 0f;
        }

        public void Pause()
        {
            if (playing) { paused = true; }
        }

        private bool Tick()
        {
            if (this == null || !playing || clip == null)
            {
                playing = false;
                return ticking = false;
            }
            if (paused) { return true; }
            float step = Time.unscaledDeltaTime;
            if (0f < delay)
            {
                delay -= step;
                return true;
            }
            time += step;
            if (time < clip.length) { return true; }
            if (loop && 0f < clip.length)
            {
                time %= clip.length;
                return true;
            }
            Stop();
            return ticking = false;
        }
    }
}
