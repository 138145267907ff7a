// Stand-in for Unity's AudioClip and AudioSource: plain state, nothing is heard. A playing source's
// time advances with the frames; a source that does not loop stops at the end of its clip.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour, ITicked
    {
        AudioClip m_Clip;
        bool m_Playing;

        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public bool loop;
        public bool playOnAwake = true;
        public float time;

        /// <summary>What PlayOneShot played, with its volume scale, in order.</summary>
        public readonly List<(AudioClip clip, float volumeScale)> oneShots = new List<(AudioClip, float)>();

        /// <summary>As in Unity, assigning a clip to a playing source stops it.</summary>
        public AudioClip clip
        {
            get { return m_Clip; }
            set { if (m_Clip != value) { m_Playing = false; time = 0f; } m_Clip = value; }
        }

        public bool isPlaying { get { return m_Playing; } }

        public void Play() { m_Playing = m_Clip != null; time = 0f; }
        public void Stop() { m_Playing = false; time = 0f; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { oneShots.Add((clip, volumeScale)); }

        void OnEnable() { if (playOnAwake && m_Clip != null && !m_Playing) Play(); }

        void ITicked.Tick(float deltaTime)
        {
            if (!m_Playing || !m_Enabled) return;
            time += deltaTime * pitch;
            if (m_Clip.length > 0 && time >= m_Clip.length)
            {
                if (loop) time %= m_Clip.length;
                else Stop();
            }
        }
    }
}
