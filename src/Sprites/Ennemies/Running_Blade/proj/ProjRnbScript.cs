/*
 * Projectile that fixes its horizontal direction toward the player once in Awake and then flies
 * level, slowed to a third under the ice stone. It stops at the first Player or Foreground trigger
 * and spawns the particle effect, and only the player takes its 35 damage.
 */
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Ennemies.Running_Blade.proj
{
    public class ProjRnbScript : MonoBehaviour
    {
        private GlobalVariables _globalVariables;
        private float _direction;
        private Rigidbody2D _rigidbody2D;
        private const float Speed = 20f;
        public GameObject particleEffect;
        private bool _hasCollided;


        private void Awake()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            // Sign returns 1 when the player's x equals the projectile's, so a tie flies right.
            _direction = Mathf.Sign(_globalVariables.GetPlayerSystem().transform.position.x - transform.position.x);
        }

        private void Update()
        {
            _rigidbody2D.velocity = _globalVariables.GetStoneSystem().GetCurrentStone() == "icestone"
                ? new Vector2(_direction * Speed / 3, 0)
                : new Vector2(_direction * Speed, 0);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Destruction waits 0.1 s, so this flag keeps a second contact in that window from
            // hitting again.
            if (_hasCollided) return;
            if (collision.CompareTag("Player"))
            {
                _hasCollided = true;
                Instantiate(particleEffect, transform.position, transform.rotation);
                collision.gameObject.GetComponent<PlayerSystem>().TakeDamage(35);
                Destroy(gameObject, 0.1f);
            }
            else if (collision.CompareTag("Foreground"))
            {
                _hasCollided = true;
                Instantiate(particleEffect, transform.position, transform.rotation);
                Destroy(gameObject, 0.1f);
            }
        }
    }
}
