/*
 * Fires a projectile along the line from its spawn point to the player's position at that moment.
 * It then flies straight at a speed halved while the ice stone is active. The first player, enemy
 * or foreground contact applies the inspector damage value to players and enemies, spawns an
 * impact effect and destroys the ray. Other tags are ignored.
 */
using System.Collections;
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Ennemies.Laser.Attack.Laser_Ray
{
    public class LaserRayScript : MonoBehaviour
    {
        public float moveSpeed = 20f;
        
        private Rigidbody2D _rb;
        private Vector2 _moveDirection;
        /// <summary>
        /// Set per prefab in the inspector and applied unchanged to both players and enemies.
        /// </summary>
        public int damage;
        public GameObject wallImpactEffect;
        public GameObject playerImpactEffect;

        private float _moveSpeed;
        private bool _isColliding;
        private GlobalVariables _globalVariables;

        private void Awake()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
            _rb = GetComponent<Rigidbody2D>();
            // Aim is fixed at spawn and never updated, so the ray does not home. A player object
            // must exist when the ray is created.
            _moveDirection = (Vector2)(_globalVariables.GetPlayerGameObject().transform.position - transform.position).normalized;
            // Unit-length start velocity. Update scales it by the current speed on its first
            // frame.
            _rb.velocity = new Vector2(_moveDirection.x, _moveDirection.y);
            _moveSpeed = moveSpeed;
            
            // (rotation)
            Vector3 vectorToTarget = _globalVariables.GetPlayerGameObject().transform.position - transform.position;
            Quaternion q = Quaternion.LookRotation(Vector3.forward, vectorToTarget);
            
            transform.rotation = q * Quaternion.Euler(0, 0, 90);
        }

        private void Update()
        {
            // Under the ice stone, speed is half the inspector value. For example, 20 becomes 10.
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
            // Blocks any second hit that the same physics step might report.
            if (_isColliding)
            {
                return;
            }
            
            switch (collision.gameObject.tag)
            {
                case "Player":
                    collision.gameObject.GetComponent<PlayerSystem>().TakeDamage(damage);
                    _globalVariables.CameraShake(0.1f);
                    // Type 0 spawns the player impact effect. Type 1, used for enemies and
                    // foreground, spawns the wall effect.
                    StartCoroutine(Instantiation(0));
                    _isColliding = true;
                    break;
                case "Ennemy":
                    collision.gameObject.GetComponent<EnnemySystem>().TakeDamage(damage);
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
            Destroy(gameObject, 0f);
            yield return null;
        }
    }
}
