/*
 * Makes a bomb that falls straight down and bursts on the first Player, enemy or Foreground
 * contact. A hit on the player deals the damage field and a hit on an enemy deals a fixed 25;
 * ground and enemy hits also shake the camera. Every hit spawns an impact effect, plays a sound,
 * hides the sprite and collider, and destroys the object 2 s later. Fall speed is halved while the
 * player's ice stone is active, and bombs that hit nothing expire after 12 s.
 */
using Sprites._Main_character.Scripts;
using Unity.Mathematics;
using UnityEngine;

namespace Sprites.Ennemies.Harpie.Attack.Bomb
{
    public class HarpieBombScript : MonoBehaviour
    {
        private Rigidbody2D _rb;
        public float moveSpeed = 10f;
        public int damage;
        public GameObject impactEffect;
        public GameObject playerImpactEffect;
        public Transform impactTransform;
        private PlayerSystem _playerSystem;
        /// <summary>
        /// Seconds before Ennemy-tagged objects can be hit; enemies touched earlier are ignored and
        /// the bomb keeps falling.
        /// </summary>
        private float _canAttack = 2f;
        private float _moveSpeed;
        private StoneSystem _stoneSystem;


        // Start is called before the first frame update
        void Start()
        {
            _playerSystem = FindObjectOfType<PlayerSystem>();
            // The stone is read from the PlayerSystem object found in the scene, which must also
            // carry a StoneSystem.
            _stoneSystem = _playerSystem.gameObject.GetComponent<StoneSystem>();
            _rb = GetComponent<Rigidbody2D>();
            Destroy(gameObject, 12f);
            // Base speed kept so the per-frame halving never compounds.
            _moveSpeed = moveSpeed;
        }

        // Update is called once per frame
        void Update()
        {
            _canAttack -= Time.deltaTime;
            if (_stoneSystem.GetCurrentStone() == "icestone")
            {
                moveSpeed = _moveSpeed / 2f;
            }
            else
            {
                moveSpeed = _moveSpeed;
            }
            // Velocity is overwritten every frame, so the fall speed is reset to exactly moveSpeed
            // downward on each frame.
            _rb.velocity = Vector2.down * moveSpeed;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                collision.gameObject.GetComponent<PlayerSystem>().TakeDamage(damage);
                Instantiate(playerImpactEffect, impactTransform.position, Quaternion.identity);
                GetComponent<AudioSource>().Play();
                // Hiding the sprite and collider instead of destroying at once keeps the
                // AudioSource alive to play and stops further triggers.
                GetComponent<SpriteRenderer>().enabled = false;
                GetComponent<CircleCollider2D>().enabled = false;
                Destroy(gameObject, 2f);
            }
            else if (collision.gameObject.CompareTag("Ennemy") && _canAttack <= 0f)
            {
                // Enemy hits use a fixed 25 damage, not the damage field.
                collision.gameObject.GetComponent<EnnemySystem>().TakeDamage(25);
                Instantiate(impactEffect, impactTransform.position, Quaternion.identity);
                _playerSystem.GlobalVariables.CameraShake(.3f);
                GetComponent<AudioSource>().Play();
                GetComponent<SpriteRenderer>().enabled = false;
                GetComponent<CircleCollider2D>().enabled = false;
                Destroy(gameObject, 2f);
            }
            else if (collision.gameObject.CompareTag("Foreground"))
            {
                Instantiate(impactEffect, impactTransform.position, Quaternion.identity);
                _playerSystem.GlobalVariables.CameraShake(.3f);
                // Only this branch checks that an AudioSource exists before playing it.
                if (GetComponent<AudioSource>())
                {
                    GetComponent<AudioSource>().Play();
                }
                GetComponent<SpriteRenderer>().enabled = false;
                GetComponent<CircleCollider2D>().enabled = false;
                Destroy(gameObject, 2f);
            }
        }
    }
}
