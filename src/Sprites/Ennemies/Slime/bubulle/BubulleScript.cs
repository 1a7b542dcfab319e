/*
 * Bullet that travels along its own right axis while bobbing on a sine wave, at half speed under
 * the ice stone. Its direction is fixed once in Start. On touching the player, who takes damage,
 * or Foreground it spawns an impact effect and is destroyed.
 */
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Ennemies.Slime.bubulle
{
    public class BubulleScript : MonoBehaviour
    {
        /// <summary>
        /// Position without the bob; the sine offset is added on top each frame, so the wobble
        /// never adds up to drift.
        /// </summary>
        private Vector3 _pos;
        [SerializeField] private float moveSpeed = 5f;
        [SerializeField] private float frequency = 20;
        [SerializeField] private float magnitude = 0.5f;
        private bool _facingRight = true;
        /// <summary>
        /// Original speed kept so moveSpeed can be halved and restored each frame, for example 5
        /// becomes 2.5 under ice.
        /// </summary>
        private float _moveSpeed;
        public GameObject impactEffect;
        public int damage = 20;

        private StoneSystem _stoneSystem;

        private void Start()
        {
            _stoneSystem = FindObjectOfType<StoneSystem>();
            _moveSpeed = moveSpeed;
            CheckWhereToFace();
            _pos = transform.position;
        }

        private void Update()
        {
            moveSpeed = _stoneSystem.GetCurrentStone() == "icestone" ? _moveSpeed / 2 : _moveSpeed;

            if (_facingRight)
                MoveRight();
            else
                MoveLeft();
        }

        private void CheckWhereToFace()
        {
            // Compares against the StoneSystem object's x; an equal x counts as facing right.
            _facingRight = !(_stoneSystem.transform.position.x < transform.position.x);
        }

        private void MoveRight()
        {
            var t = transform;
            _pos += t.right * (Time.deltaTime * moveSpeed);
            // With the defaults the offset is sin(Time.time * 20) * 0.5, so it swings 0.5 units
            // each way about three times a second.
            transform.position = _pos + t.up * (Mathf.Sin(Time.time * frequency) * magnitude);
        }

        private void MoveLeft()
        {
            var t = transform;
            _pos -= t.right * (Time.deltaTime * moveSpeed);
            transform.position = _pos + t.up * (Mathf.Sin(Time.time * frequency) * magnitude);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                collision.gameObject.GetComponent<PlayerSystem>().TakeDamage(damage);
                Instantiate(impactEffect, transform.position, Quaternion.identity);
                Destroy(gameObject);
            }
            else if (collision.gameObject.CompareTag("Foreground"))
            {
                Instantiate(impactEffect, transform.position, Quaternion.identity);
                Destroy(gameObject);
                
            }
        }
    }
}
