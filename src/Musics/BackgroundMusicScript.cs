using System.Collections;
using UnityEngine;

namespace Musics
{
    /// <summary>
    /// The level's background music, played by the AudioSource of the GlobalVariables object.
    /// Cinematics fade it out and the level 0 intro starts it again.
    /// </summary>
    public class BackgroundMusicScript : MonoBehaviour
    {
        private AudioSource _audioSource;
        private float _volume;
        private bool _isFadingOut;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            // The volume set in the inspector, given back after each fade.
            _volume = _audioSource.volume;
        }

        public void PlayMusic()
        {
            // Ends a fade still running, so it does not stop the music started here.
            _isFadingOut = false;
            _audioSource.volume = _volume;
            _audioSource.Play();
        }

        /// <summary>
        /// Fades the music at 0.4 volume per scaled second, as the cinematics' own fades do, then
        /// stops it and gives the volume back for the next PlayMusic.
        /// </summary>
        public IEnumerator FadeOutAndStop()
        {
            _isFadingOut = true;
            while (_isFadingOut && _audioSource.volume > 0)
            {
                _audioSource.volume -= 0.4f * Time.deltaTime;
                yield return null;
            }

            // PlayMusic was called during the fade: the music goes on.
            if (!_isFadingOut)
            {
                yield break;
            }

            _isFadingOut = false;
            _audioSource.Stop();
            _audioSource.volume = _volume;
        }
    }
}
