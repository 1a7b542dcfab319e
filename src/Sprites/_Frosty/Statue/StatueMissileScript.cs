/*
 * Moves a projectile horizontally toward the side the player was on when it spawned, fades its 2D
 * light, and damages the player on contact. Start picks the direction once and caches the
 * position. Update then moves that cached position along transform.right, at half speed under
 * icestone. The object destroys itself after 5 seconds or when it hits the player.
 */
using System;
using Sprites._Main_character.Scripts;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Random = UnityEngine.Random;

namespace Sprites._Frosty.Statue
{
    public class StatueMissileScript : MonoBehaviour
    {
        private Vector3 _pos;
        public float moveSpeed = 10f;
        /// <summary>
        /// Base speed that Update copies into moveSpeed every frame, or halves under icestone.
        /// </summary>
        private float _moveSpeed = 10f;
        private bool _facingRight = true;
        public GameObject impactEffect;
        public int damage = 25;
        
        private GlobalVariables _globalVariables;
        private Light2D _light2D;
        private void Awake()
        {
            _light2D = GetComponent<Light2D>();
        }
        private void Start()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
            CheckWhereToFace();
            _pos = transform.position;
            Destroy(gameObject, 5f);
        }

        void Update()
        {
            if (_globalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                if (_light2D.intensity > 0f)
                {
                    // Under icestone the light fades at 0.25 per second instead of 0.5, so an
                    // intensity of 1 lasts 4 seconds instead of 2.
                    _light2D.intensity -= Time.deltaTime / 4f;
                }
                moveSpeed = _moveSpeed / 2f;
            }
            else 
            {
                if (_light2D.intensity > 0f)
                {
                    _light2D.intensity -= Time.deltaTime / 2f;
                }
                moveSpeed = _moveSpeed;
            }
            
            if (_facingRight)
            {
                MoveRight();
            }
            else
            {
                MoveLeft();
            }
            
        }

        private void CheckWhereToFace()
        {
            // Direction is fixed at spawn from the player's x position, and an equal x counts as
            // right.
            _facingRight = !(_globalVariables.GetPlayerSystem().transform.position.x < transform.position.x);
        }
        private void MoveRight()
        {
            var transform1 = transform;
            // The cached _pos is advanced and written back, so at moveSpeed 10 a 0.02-second frame
            // moves 0.2 units along transform.right.
            _pos += transform1.right * Time.deltaTime * moveSpeed;
            transform.position = _pos;
        }

        private void MoveLeft()
        {
            var transform1 = transform;
            _pos -= transform1.right * Time.deltaTime * moveSpeed;
            transform.position = _pos;
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            // Only colliders tagged Player react and anything else is passed through, so the
            // 5-second lifetime is what removes a missed shot.
            if (!collision.gameObject.CompareTag("Player"))
            {
                return;
            }
            collision.gameObject.GetComponent<PlayerSystem>().TakeDamage(damage);
            Instantiate(impactEffect, transform.position, Quaternion.identity);
            Destroy(gameObject, 0f);
        }
    }
}
