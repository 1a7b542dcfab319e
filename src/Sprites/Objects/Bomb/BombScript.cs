/*
 * Sets off a bomb once, on its first qualifying trigger contact. Patrol colliders, bomb colliders
 * and trapdoors simply detonate it, breakable boxes are blown up, enemies take 45 damage and the
 * player takes 15. _hasExploded blocks repeats. Explode hides the sprite, plays the sound, spawns
 * the explosion particle and destroys the bomb once the sound ends.
 */
using System.Collections;
using Sprites.Ennemies;
using Sprites._Main_character.Scripts;
using Sprites.Objects.Box.Breakable;
using UnityEngine;

namespace Sprites.Objects.Bomb
{
    public class BombScript : MonoBehaviour
    {
        public GameObject explosionParticle;
        private bool _hasExploded;
        private GlobalVariables _globalVariables;
        private AudioSource _audioSource;
        private SpriteRenderer _spriteRenderer;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _globalVariables = FindObjectOfType<GlobalVariables>();
            _audioSource = GetComponent<AudioSource>();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (_hasExploded) return;

            // Distance is measured in 2D with z dropped. Hits within 15 units of the player shake
            // the camera for 0.1, except in the player-hit branch, which never shakes.
            var distanceToPlayer = Vector3.Distance((Vector2) transform.position,
                (Vector2) _globalVariables.GetPlayerGameObject().transform.position);

            // The order of the branches decides the outcome when a collider fits more than one
            // case, because tag and name checks come before component checks. A contact that
            // matches none of the cases leaves the bomb armed.
            if (collision.CompareTag("Patrol Collider") || collision.name.Contains("Bomb collider") ||
                collision.name.Contains("Trapdoor"))
            {
                if (distanceToPlayer < 15) _globalVariables.CameraShake(.1f);
                _hasExploded = true;
                StartCoroutine(Explode());
            }
            else if (collision.GetComponent<BreakableBoxScript>() != null)
            {
                _hasExploded = true;
                if (distanceToPlayer < 15) _globalVariables.CameraShake(.1f);
                collision.GetComponent<BreakableBoxScript>().Explode(_globalVariables);
                StartCoroutine(Explode());
            }
            else if (collision.GetComponent<EnnemySystem>() != null)
            {
                _hasExploded = true;
                if (distanceToPlayer < 15) _globalVariables.CameraShake(.1f);
                collision.GetComponent<EnnemySystem>().TakeDamage(45);
                StartCoroutine(Explode());
            }
            else if (collision.CompareTag("Player"))
            {
                _hasExploded = true;
                collision.GetComponent<PlayerSystem>().TakeDamage(15);
                StartCoroutine(Explode());
            }
        }

        private IEnumerator Explode()
        {
            _spriteRenderer.enabled = false;
            _audioSource.Play();
            Instantiate(explosionParticle, transform.position, Quaternion.identity);

            while (_audioSource.isPlaying)
                yield return null;

            // The bomb object lasts until its sound finishes and then 0.1 seconds more.
            Destroy(gameObject, .1f);
        }
    }
}
