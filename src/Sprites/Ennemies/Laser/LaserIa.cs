/*
 * Makes a stationary turret shoot whenever the player is alive and strictly within distanceToFire.
 * Moving mode spawns bulletSprite, and fixed mode spawns fixedBulletSprite. A shared countdown
 * paces the shots and is scaled by animator speed, so the ice stone slows the firing rate too.
 * StopChasePlayer silences moving mode only. An attack light glows while the attack animation
 * state plays.
 */
using UnityEngine;
using Sprites._Main_character.Scripts;

namespace Sprites.Ennemies.Laser
{
    public class LaserIa : MonoBehaviour
    {
        private static readonly int Attack = Animator.StringToHash("Attack");

        [Header("Fixed laser")]
        public bool isLaserFixed = false;
        public GameObject fixedBulletSprite;

        /// <summary>
        /// Firing radius, checked with a strict less-than.
        /// </summary>
        public float distanceToFire = 10f;
        [Header("General")]
        public UnityEngine.Experimental.Rendering.Universal.Light2D attackLight;
        public GameObject bulletSprite;
        public Transform bulletTransform;
        public float startTimeBetweenAttack;
        
        private EnnemySystem _ennemySystem;
        /// <summary>
        /// Starts at zero, so the first shot fires on the first frame the player is in range.
        /// </summary>
        private float _timeBetweenAttack = 0f;
        private float _distanceToPlayer;
        private Animator _animator;
        private AudioSource _audioSource;
        /// <summary>
        /// Cleared by StopChasePlayer. Fixed mode never reads it and keeps firing.
        /// </summary>
        private bool _chasePlayer = true;

        private void Awake()
        {
            _ennemySystem = GetComponent<EnnemySystem>();
            _animator = GetComponent<Animator>();
            _audioSource = GetComponent<AudioSource>();
        }

        private void Update()
        {
            // A dead or absent player stops everything, including the light update.
            if (_ennemySystem.GlobalVariables == null 
                || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null 
                || _ennemySystem.GlobalVariables.GetPlayerSystem().WhatIsCurrentHealth() <= 0)
            {
                return;
            }

            // The light turns on only in the state named "LaserAttack_anim".
            attackLight.intensity = _animator.GetCurrentAnimatorStateInfo(0).IsName("LaserAttack_anim") ? 0.05f : 0f;

            if (_ennemySystem.GlobalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                _animator.speed = 0.3f;
            }
            else
            {
                _animator.speed = 1f;
            }
            
            _distanceToPlayer = Vector3.Distance((Vector2)transform.position, (Vector2)_ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position);
            
            // Moving lasers
            if (!isLaserFixed)
            {
                if (!(_distanceToPlayer < distanceToFire) || !_chasePlayer)
                {
                    return;
                }

                // Firing at 0.1 instead of zero shortens each cycle slightly. With
                // startTimeBetweenAttack 2 the gap is about 1.9 s at speed 1, or about 6.3 s under
                // ice.
                if (_timeBetweenAttack <= 0.1)
                {
                    // The sound is left alone while it plays, so a fast shot never cuts it off.
                    if (!_audioSource.isPlaying)
                    {
                        _audioSource.Play();
                    }

                    _animator.SetTrigger(Attack);
                    Instantiate(bulletSprite, bulletTransform.position, Quaternion.identity);
                    _timeBetweenAttack = startTimeBetweenAttack;
                }
                else
                {
                    // Out of range the method returns early, so the countdown pauses instead of
                    // running ahead.
                    _timeBetweenAttack -= Time.deltaTime * _animator.speed;
                }

                return;
            }

            // Fixed lasers
            if (!(_distanceToPlayer < distanceToFire))
            {
                return;
            }
            
            if (_timeBetweenAttack <= 0.1)
            {
                if (!_audioSource.isPlaying)
                {
                    _audioSource.Play();
                }

                _animator.SetTrigger(Attack);
                Instantiate(fixedBulletSprite, bulletTransform.position, Quaternion.identity);
                _timeBetweenAttack = startTimeBetweenAttack;
            }
            else
            {
                _timeBetweenAttack -= Time.deltaTime * _animator.speed;
            }
        }

        /// <summary>
        /// Public hook that ends moving-mode fire for good on this instance. Nothing here turns it
        /// back on.
        /// </summary>
        public void StopChasePlayer()
        {
            _chasePlayer = false;
        }
    }
}
