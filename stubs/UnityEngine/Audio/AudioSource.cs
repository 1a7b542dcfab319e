// Stand-in for UnityEngine's audio sources (AudioSource, AudioClip, AudioReverbFilter): plain code, not the engine; nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A sound asset: only its name and length in seconds (1 s unless given).</summary>
    public class AudioClip : Object
    {
        public AudioClip() : this("", 1f)
        {
        }

        public AudioClip(string name, float length = 1f)
        {
            this.name = name;
            this.length = Math.Max(0f, length);
        }

        public float length { get; }
    }

    /// <summary>
    /// Keeps clip, volume, loop and spatial blend. Play starts the clip from its start; a clip that is not
    /// looping stops by itself after its length in real time (audio is not slowed by Time.timeScale).
    /// Without a clip nothing plays. As in Unity, a source plays when its object is loaded or activated unless
    /// playOnAwake is off.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> Playing = new List<AudioSource>();

        private float _volume = 1f;
        private float _spatialBlend;

        [NonSerialized] private bool _isPlaying;
        [NonSerialized] private float _time;

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public bool playOnAwake { get; set; } = true;

        /// <summary>0 to 1; values outside are clamped, as in Unity.</summary>
        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        /// <summary>0 = 2D, 1 = 3D; clamped to 0..1.</summary>
        public float spatialBlend
        {
            get => _spatialBlend;
            set => _spatialBlend = Mathf.Clamp01(value);
        }

        public bool isPlaying => _isPlaying && !IsDestroyed;

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get => _time;
            set => _time = Math.Max(0f, value);
        }

        public void Play()
        {
            if (IsDestroyed)
            {
                return;
            }

            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }

            _time = 0f;
            if (clip == null)
            {
                Stop();
                return;
            }

            if (!_isPlaying)
            {
                _isPlaying = true;
                Playing.Add(this);
            }
        }

        /// <summary>Called by the host when the object is loaded or activated.</summary>
        internal void Awake()
        {
            if (playOnAwake && isActiveAndEnabled)
            {
                Play();
            }
        }

        public void Stop()
        {
            _isPlaying = false;
            Playing.Remove(this);
        }

        /// <summary>Stops playing but keeps the position; UnPause goes on from there (Play restarts).</summary>
        public void Pause()
        {
            if (!_isPlaying)
            {
                return;
            }

            _isPlaying = false;
            Playing.Remove(this);
        }

        public void UnPause()
        {
            if (_isPlaying || clip == null || !isActiveAndEnabled)
            {
                return;
            }

            _isPlaying = true;
            Playing.Add(this);
        }

        /// <summary>Advances the playing sources by real time; disabled, deactivated or destroyed ones stop.</summary>
        internal static void StepAll(float realDt)
        {
            foreach (var source in Playing.ToArray())
            {
                if (!source || !source.isActiveAndEnabled || source.clip == null)
                {
                    source.Stop();
                    continue;
                }

                source._time += realDt;
                if (source._time < source.clip.length)
                {
                    continue;
                }

                if (source.loop && source.clip.length > 0f)
                {
                    source._time %= source.clip.length;
                }
                else
                {
                    source._time = 0f;
                    source.Stop();
                }
            }
        }

        internal static void ResetAll()
        {
            Playing.Clear();
        }
    }

    public enum AudioReverbPreset
    {
        Off,
        Auditorium
    }

    /// <summary>Keeps the reverb preset it is set to; nothing is heard.</summary>
    public class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.Off;
    }
}
