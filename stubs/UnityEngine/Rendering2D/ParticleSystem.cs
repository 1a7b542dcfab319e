// Stand-in for UnityEngine's ParticleSystem: plays for its duration (or until stopped when looping); no particles are made.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> Playing = new List<ParticleSystem>();

        /// <summary>Seconds of scaled time one play lasts when not looping (stand-in setting; 1 s by default).</summary>
        public float duration = 1f;

        /// <summary>A looping system plays until Stop (stand-in setting).</summary>
        public bool loop;

        [System.NonSerialized] private bool _isPlaying;
        [System.NonSerialized] private float _time;

        public bool isPlaying => _isPlaying && !IsDestroyed;

        /// <summary>Seconds since Play.</summary>
        public float time => _time;

        /// <summary>Starts (or restarts) playing; a system on an inactive object does not play.</summary>
        public void Play()
        {
            if (IsDestroyed || !gameObject.activeInHierarchy)
            {
                return;
            }

            _time = 0f;
            if (!_isPlaying)
            {
                _isPlaying = true;
                Playing.Add(this);
            }
        }

        public void Stop()
        {
            _isPlaying = false;
            Playing.Remove(this);
        }

        internal static void StepAll(float dt)
        {
            foreach (var system in Playing.ToArray())
            {
                if (!system || !system.gameObject.activeInHierarchy)
                {
                    // Destroyed or deactivated systems stop, as their particles go with them.
                    system.Stop();
                    continue;
                }

                system._time += dt;
                if (!system.loop && system._time >= system.duration)
                {
                    system.Stop();
                }
            }
        }

        internal static void ResetAll()
        {
            Playing.Clear();
        }
    }
}
