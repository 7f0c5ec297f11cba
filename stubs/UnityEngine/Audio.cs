// Stand-in for Unity's audio (UnityEngine): AudioSource, AudioClip; state is kept, nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool mute;
        private bool _Playing;
        private float _EndTime;

        public bool isPlaying
        {
            get { return _Playing && (loop || clip == null || Time.time < _EndTime); }
        }

        public void Play()
        {
            _Playing = clip != null;
            _EndTime = Time.time + (clip == null ? 0f : clip.length);
        }

        public void Stop()
        {
            _Playing = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
        }
    }
}
