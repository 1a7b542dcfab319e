using Sprites._Main_character.Scripts;
using Sprites.Ennemies;
using Sprites.Objects.Pressure_Plate;
using UnityEngine;
using UnityEngine.Serialization;

namespace Sprites._Main_character.Bow.Arrow
{
    public class ArrowScript : MonoBehaviour
    {
        private int _direction;
        private int _arrowDamage = 20;
        private const float MoveSpeed = 20f;
 
        [FormerlySerializedAs("ExplosionParticle")] public GameObject explosionParticle;

        private bool _hasCollided;
        internal bool CanMove;
        private Rigidbody2D _rigidbody2D;
        private SimplePressurePlateScript _plateScript;

        private void Awake()
        {
            _rigidbody2D = GetComponent<Rigidbody2D>();
            CanMove = true;
            _hasCollided = false;
            // The arrow takes its flight sign from the player's facing at spawn, +1 or -1, and
            // mirrors its own sprite to match; later turns of the player do not affect it.
            _direction = (int) Mathf.Sign(FindObjectOfType<PlayerSystem>().gameObject.transform.localScale.x);
            transform.localScale = new Vector3(transform.localScale.x * _direction, transform.localScale.y,
                transform.localScale.z);
            // Arrows that never hit anything are removed after 15 seconds; a plate stops this for
            // the 35 s of a lodged arrow.
            StartCoroutine(DestroyTheObject(15f));
        }


        private void Update()
        {
            if (!CanMove)
            {
                _rigidbody2D.gravityScale = 0;
                return;
            }

            // The arrow is moved by transform rather than physics, at 20 units per second along
            // its direction, sinking 0.001 units each frame, so the drop depends on frame rate.
            transform.position = new Vector3(transform.position.x + Time.deltaTime * MoveSpeed * _direction,
                transform.position.y - 0.001f, transform.position.z);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Damage is read from the player at hit time, so any upgrade made while the arrow is
            // in flight still applies.
            _arrowDamage = FindObjectOfType<PlayerSystem>().ArrowDamage;
            if (collision.CompareTag("Ennemy") || collision.CompareTag("Sleepy") || collision.CompareTag("Slime"))
            {
                // _hasCollided ensures an arrow touching several colliders in one frame deals
                // damage and spawns particles only once.
                if (!_hasCollided)
                {
                    Instantiate(explosionParticle, transform.position, Quaternion.identity);
                    collision.GetComponent<EnnemySystem>().TakeDamage(_arrowDamage);
                }

                _hasCollided = true;
                StartCoroutine(DestroyTheObject(0f));
            }
            else if (collision.CompareTag("Foreground") && CanMove)
            {
                if (!_hasCollided)
                {
                    Instantiate(explosionParticle, transform.position, Quaternion.identity);
                }

                _hasCollided = true;
                StartCoroutine(DestroyTheObject(0f));
            }
            else if (collision.gameObject.name.Contains("Pressure Plate"))
            {
                if (!_hasCollided)
                {
                    Instantiate(explosionParticle, transform.position, Quaternion.identity);
                }

                _hasCollided = true;
                _plateScript = collision.gameObject.GetComponent<SimplePressurePlateScript>();
                // An arrow lodged in a plate stays for 35 seconds and stops moving.
                StopAllCoroutines();
                StartCoroutine(DestroyTheObject(35f));
                CanMove = false;
            }
        }

        /// <summary>
        /// Coroutine is used to destroy the gameObject of an arrow
        /// </summary>
        /// <param name="time">time before the gameObject is destroyed</param>
        /// <returns>Null</returns>
        private System.Collections.IEnumerator DestroyTheObject(float time)
        {
            // A lodged arrow (CanMove false, whichever of it and its plate met the other first)
            // holds the plate's doors open until it goes.
            yield return new WaitForSeconds(time);
            if (!CanMove)
            {
                _plateScript.DesactivatePressurePlate();
            }

            Destroy(gameObject);
        }
    }
}
