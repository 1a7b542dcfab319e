/*
 * Moves a projectile straight down from where it spawns, at a speed halved while the ice stone is
 * active. On its first contact with the player, an enemy or foreground, it applies 500 damage to
 * players and enemies, spawns an impact effect and destroys itself. Any other tag is ignored and
 * the ray keeps moving.
 */
using System.Collections;
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Ennemies.Laser.Attack.Laser_Ray
{
    public class FixedLaserRayScript : MonoBehaviour
    {
        /// <summary>
        /// Overwritten every frame. The inspector value is kept in _moveSpeed.
        /// </summary>
        public float moveSpeed = 20f;
        
        private Rigidbody2D _rb;
        private Vector2 _moveDirection;
        private const int Damage = 500;
        public GameObject wallImpactEffect;
        public GameObject playerImpactEffect;

        private float _moveSpeed;
        private bool _isColliding;
        private GlobalVariables _globalVariables;

        private void Awake()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
            _rb = GetComponent<Rigidbody2D>();
            _moveDirection = Vector3.down.normalized;
            // Unit-length start velocity. Update replaces it with the scaled velocity on its first
            // frame.
            _rb.velocity = new Vector2(_moveDirection.x, _moveDirection.y);
            _moveSpeed = moveSpeed;
            
            // (rotation)
            Vector3 vectorToTarget = Vector3.down;
            // Points the local y axis downward. The extra 90 degrees about z then lines the
            // sprite's x axis up with the direction of travel.
            Quaternion q = Quaternion.LookRotation(Vector3.forward, vectorToTarget);
            
            transform.rotation = q * Quaternion.Euler(0, 0, 90);
        }

        private void Update()
        {
            if (_globalVariables.GetPlayerGameObject() != null && _globalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                moveSpeed = _moveSpeed / 2;
            }
            else
            {
                moveSpeed = _moveSpeed;
            }
            
            _rb.velocity = new Vector2(_moveDirection.x * moveSpeed, _moveDirection.y * moveSpeed);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Only the first qualifying contact acts, since the object is destroyed right after
            // it.
            if (_isColliding)
            {
                return;
            }
            
            switch (collision.gameObject.tag)
            {
                case "Player":
                    collision.gameObject.GetComponent<PlayerSystem>().TakeDamage(Damage);
                    _globalVariables.CameraShake(0.1f);
                    // Type 0 spawns the player impact effect. Type 1 spawns the wall effect, used
                    // for enemies and foreground.
                    StartCoroutine(Instantiation(0));
                    _isColliding = true;
                    break;
                case "Ennemy":
                    collision.gameObject.GetComponent<EnnemySystem>().TakeDamage(Damage);
                    StartCoroutine(Instantiation(1));
                    _isColliding = true;
                    break;
                case "Foreground":
                    StartCoroutine(Instantiation(1));
                    _isColliding = true;
                    break;
            }
        }

        private IEnumerator Instantiation(int type)
        {
            Instantiate(type == 1 ? wallImpactEffect : playerImpactEffect, transform.position, Quaternion.identity);
            // Destroy with zero delay removes the ray at the end of this frame.
            Destroy(gameObject, 0f);
            yield return null;
        }
    }
}
