/*
 * Hands a named stone to the player's stone system on contact, then hides the pickup and brings it
 * back after respawnTime seconds. Awake caches the components and the starting color and light
 * intensity. RespawnObject fades the pickup out while the pickup particle plays, then waits,
 * replays the particle while fading back in, and finally re-enables the collider and restores the
 * cached values.
 */
using System.Collections;
using Sprites._Main_character.Scripts;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Sprites.Items.Stones
{
    public class StonePickupScript : MonoBehaviour
    {
        public ParticleSystem pickupParticle;
        public string stoneName;
        private Color _defaultColor;
        private float _defaultLightIntensity;
        private CircleCollider2D _circleCollider2D;
        private AudioSource _audioSource;
        private Light2D _light2D;
        /// <summary>
        /// Seconds between the end of the fade-out and the start of the fade-in; the same value is
        /// also passed to PickupStone.
        /// </summary>
        public float respawnTime = 10f;

        private SpriteRenderer _spriteRenderer;

        private void Awake()
        {
            _circleCollider2D = GetComponent<CircleCollider2D>();
            _light2D = GetComponentInChildren<Light2D>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _audioSource = GetComponent<AudioSource>();
            _defaultColor = _spriteRenderer.color;
            // These starting values are what RespawnObject restores at the end, so the pickup
            // looks the same on every respawn.
            _defaultLightIntensity = _light2D.intensity;
        }


        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!other.CompareTag("Player")) return;
            other.GetComponent<PlayerSystem>().GlobalVariables.GetStoneSystem()
                .PickupStone(stoneName, respawnTime, _spriteRenderer.sprite);
            pickupParticle.Play();
            _audioSource.Play();
            StartCoroutine(RespawnObject());
        }

        private IEnumerator RespawnObject()
        {
            // The collider stays off for the whole cycle, so a second contact cannot start another
            // RespawnObject until the fade-in has finished.
            _circleCollider2D.enabled = false;
            while (pickupParticle.isPlaying)
            {
                var spriteRendererColor = _spriteRenderer.color;
                _spriteRenderer.color = new Color(spriteRendererColor.r, spriteRendererColor.g, spriteRendererColor.b,
                    spriteRendererColor.a - 10f);
                // The light changes by 0.01 per frame while the particle plays, so the total
                // change depends on frame count; it is restored at the end.
                _light2D.intensity -= .01f;
                yield return null;
            }

            // For example, with respawnTime 10 at 60 frames per second this loop runs about 600
            // frames.
            var timer = respawnTime;
            while (timer > 0)
            {
                timer -= Time.deltaTime;
                yield return null;
            }

            // Replaying the same particle marks the reappearance, and its play time sets how long
            // the fade-in loop below runs.
            pickupParticle.Play();
            while (pickupParticle.isPlaying)
            {
                var spriteRendererColor = _spriteRenderer.color;
                _spriteRenderer.color = new Color(spriteRendererColor.r, spriteRendererColor.g, spriteRendererColor.b,
                    spriteRendererColor.a + 10f);
                _light2D.intensity += .01f;
                yield return null;
            }

            _circleCollider2D.enabled = true;
            // Color and light are restored to the values captured in Awake, whatever the per-frame
            // steps left.
            _spriteRenderer.color = _defaultColor;
            _light2D.intensity = _defaultLightIntensity;
            yield return null;
        }
    }
}
