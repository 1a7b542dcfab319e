/*
 * Moves an enemy bullet in a straight line toward wherever the StoneSystem object was at spawn,
 * damaging a Player-tagged collider on contact. Start fixes the direction and rotation once, and
 * Update reapplies the speed each frame, halving it while the ice stone is active. Hitting the
 * player or Foreground spawns an impact effect and removes the bullet; otherwise it expires after
 * 10 s.
 */
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Ennemies.Compi.attack.bullet
{
    public class BulletScript : MonoBehaviour
    {
        private Rigidbody2D _rb;
        public float moveSpeed = 7f;
        private Vector2 _moveDirection;
        private GameObject _target;
        public int damage;
        public GameObject impactEffect;
        private float _moveSpeed;
        private StoneSystem _stoneSystem;

        // Start is called before the first frame update
        private void Start()
        {
            _stoneSystem = FindObjectOfType<StoneSystem>();
            _rb = GetComponent<Rigidbody2D>();
            _target = _stoneSystem.gameObject;
            var position = _target.transform.position;
            // Direction is captured once, so the bullet does not follow later movement of the
            // target.
            _moveDirection = (position - transform.position).normalized;
            _rb.velocity = new Vector2(_moveDirection.x, _moveDirection.y);
            Destroy(gameObject, 10);
            // Copy of the inspector speed; Update overwrites moveSpeed from it each frame, so the
            // halving never compounds.
            _moveSpeed = moveSpeed;
            
            Vector3 dir = position - transform.position;
            Quaternion rotation = Quaternion.LookRotation(Vector3.forward, dir);
            // LookRotation points local up along the flight direction; the extra 90° about z turns
            // local right onto that direction instead.
            transform.rotation = rotation * Quaternion.Euler(0, 0, 90); 
        }

        // Update is called once per frame
        void Update()
        {
            if (_target != null && _stoneSystem.GetCurrentStone() == "icestone")
            {
                moveSpeed = _moveSpeed / 2f;
            }
            else
            {
                moveSpeed = _moveSpeed;
            }
            _rb.velocity = new Vector2(_moveDirection.x * moveSpeed, _moveDirection.y * moveSpeed);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                
                // Damage comes from the public damage field; the Player object must carry a
                // PlayerSystem.
                collision.gameObject.GetComponent<PlayerSystem>().TakeDamage(damage);
                Instantiate(impactEffect, transform.position, Quaternion.identity);
                Destroy(gameObject);
            } 
            else if (collision.gameObject.CompareTag("Foreground"))
            {
                Instantiate(impactEffect, transform.position, Quaternion.identity);
                Destroy(gameObject, 0f);
            }
        }
    }
}
