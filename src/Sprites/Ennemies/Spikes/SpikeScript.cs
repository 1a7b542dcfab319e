/*
 * Spikes knock the player back and deal health damage on contact, at most once every 0.2 seconds.
 * Enter and stay triggers both go to Collision, so a player resting on the spikes keeps being hit
 * about every 0.2 seconds; the Cooldown coroutine holds _isColliding for that window.
 */
using System.Collections;
using Sprites._Main_character.Controller_scripts.Scripts.Player;
using Sprites._Main_character.Scripts;
using Unity.Mathematics;
using UnityEngine;

namespace Sprites.Ennemies.Spikes
{
    public class SpikeScript : MonoBehaviour
    {
        public int damage;
        public GameObject bulletSprite;
        
        private AudioSource _audioSource;
        private SpriteRenderer _spriteRenderer;
        /// <summary>
        /// True during the 0.2 s lockout; Collision returns early while it is set.
        /// </summary>
        private bool _isColliding;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _audioSource = GetComponent<AudioSource>();
        }
        
        private void OnTriggerEnter2D(Collider2D collision)
        {
            Collision(collision);
        }

        private void OnTriggerStay2D(Collider2D collision)
        {
            Collision(collision);
        }

        private void Collision (Component collision)
        {
            if (_isColliding || !collision.CompareTag("Player"))
            {
                return;
            }
            
            // The lockout starts before the knockback and damage, so any trigger during the window
            // is ignored.
            StartCoroutine(Cooldown());
            
            if (_spriteRenderer != null)
            {
                // Spikes flipped upside down or with any nonzero z component of the rotation
                // quaternion push the player by -10; upright spikes push by +10.
                if(_spriteRenderer.flipY || transform.rotation.z != 0)
                {
                    collision.GetComponent<CharacterController2D>().Move(-10f, true, false);
                }
                else
                {
                    collision.GetComponent<CharacterController2D>().Move(10f, true, false);
                    
                }
            }
            else
            {
                // With no SpriteRenderer the spike is treated as upright.
                collision.GetComponent<CharacterController2D>().Move(10f, true, false);
            }
            
            collision.gameObject.GetComponent<PlayerSystem>().TakeHealthDamage(damage);
            // bulletSprite is spawned at the player's position each hit.
            Instantiate(bulletSprite, collision.transform.position, quaternion.identity);
            
            _audioSource.Play();
            
        }
        
        private IEnumerator Cooldown()
        {
            _isColliding = true;
            
            yield return new WaitForSeconds(0.2f);
            
            _isColliding = false;
        }
    }
}
