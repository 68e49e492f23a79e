// Stand-in for the Unity engine: audio. No sound is made; AudioSource keeps its state and logs what it
// does, one line per action (one-shot sounds are not logged).
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        private bool muted;

        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public bool mute
        {
            get => muted;
            set
            {
                if (muted != value)
                {
                    muted = value;
                    LogAction("mute " + (value ? "on" : "off"));
                }
            }
        }

        public void Play()
        {
            isPlaying = clip != null;
            LogAction("play " + (clip != null ? clip.name : "nothing"));
        }

        public void Stop()
        {
            isPlaying = false;
            LogAction("stop");
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }
}
