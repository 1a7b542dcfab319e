/*
 * Spawned shock wave that slides sideways at 30 units per second in the sign of dir and expires
 * after 0.8 s, about 24 units of travel. Its first Player trigger deals 25 damage and destroys it,
 * and the flag stops repeat hits.
 */
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Ennemies.Running_Blade.gpeffe
{
    public class GpEffectScript : MonoBehaviour
    {
        private Rigidbody2D _rigidbody2D;
        public int dir = 1;
        private bool _hasCollided;

        private void Start()
        {
            _rigidbody2D = GetComponent<Rigidbody2D>();
            Destroy(gameObject, 0.8f);
        }

        private void Update()
        {
            _rigidbody2D.velocity = new Vector2(dir * 30, 0);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!other.CompareTag("Player") || _hasCollided) return;
            _hasCollided = true;
            other.GetComponent<PlayerSystem>().TakeDamage(25);
            Destroy(gameObject, 0);
        }
    }
}
