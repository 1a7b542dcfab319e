/*
 * Moves the missile by accumulating its own position rather than through physics. The direction is
 * chosen once in Awake from the player's position, while speed is recomputed each frame from the
 * current stone. Trigger contact with the player, an enemy or foreground geometry spawns the
 * impact effect and destroys the missile.
 */
using Sprites._Main_character.Scripts;
using Sprites.Ennemies;
using UnityEngine;

namespace Sprites._Frosty.Gargoyle
{
    /// <summary>
    /// Missile that travels in a straight line along one axis, toward the side of its spawn point
    /// where the player lies, and is destroyed on its first hit or after 12 seconds.
    /// </summary>
    public class GargoyleMissileScript : MonoBehaviour
    {
        public int damage = 21;
        public int speed = 12;
        public bool isVertical;
        public GameObject impactEffect;

        private GlobalVariables _globalVariables;
        /// <summary>
        /// For a vertical missile, true means upward.
        /// </summary>
        private bool _facingRight;
        private int _speed;
        /// <summary>
        /// Accumulated and written back each frame, so any other change to the transform's position
        /// is overwritten on the next frame.
        /// </summary>
        private Vector3 _pos;

        private void Awake()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();

            // A player at exactly the same x (or y) counts as right (or up).
            if (!isVertical) _facingRight = !(_globalVariables.GetPlayerGameObject().transform.position.x < transform.position.x);
            else _facingRight = !(_globalVariables.GetPlayerGameObject().transform.position.y < transform.position.y);

            _pos = transform.position;
            Destroy(gameObject, 12f);
        }

        private void Update()
        {
            // Integer halving: the default 12 becomes 6, and an odd 13 would also become 6.
            _speed = _globalVariables.GetStoneSystem().GetCurrentStone() == "icestone" ? speed/2 : speed;
            
            if (!isVertical)
            {
                if (_facingRight) MoveRight();
                else MoveLeft();
            }
            else
            {
                if (_facingRight) MoveUp();
                else MoveDown();
            }
        }

        private void MoveRight()
        {
            var thisTransform = transform;
            _pos += thisTransform.right * (Time.deltaTime * _speed);
            transform.position = _pos;
        }

        private void MoveLeft()
        {
            // Sets a fixed scale with the x axis negated to mirror the sprite; MoveDown does the
            // same on the y axis.
            transform.localScale = new Vector3(-1.850202f, 1.850202f, 1.850202f);
            var thisTransform = transform;
            _pos -= thisTransform.right * (Time.deltaTime * _speed);
            transform.position = _pos;
        }

        private void MoveUp()
        {
            var thisTransform = transform;
            _pos += thisTransform.up * (Time.deltaTime * _speed);
            transform.position = _pos;
        }

        private void MoveDown()
        {
            transform.localScale = new Vector3(3.2292f, -3.2292f, 3.2292f);
            var thisTransform = transform;
            _pos -= thisTransform.up * (Time.deltaTime * _speed);
            transform.position = _pos;
        }

        /// <summary>
        /// The tag checks are separate, but a collider has one tag, so at most one branch runs.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                collision.gameObject.GetComponent<PlayerSystem>().TakeDamage(damage);
                Instantiate(impactEffect, transform.position, Quaternion.identity);
                Destroy(gameObject);
            }
            
            if (collision.gameObject.CompareTag("Ennemy"))
            {
                // Enemies take half damage with integer division: the default 21 becomes 10.
                collision.gameObject.GetComponent<EnnemySystem>().TakeDamage(damage / 2);
                Instantiate(impactEffect, transform.position, Quaternion.identity);
                Destroy(gameObject);
            }
            
            if(collision.gameObject.CompareTag("Foreground"))
            {
                Instantiate(impactEffect, transform.position, Quaternion.identity);
                Destroy(gameObject);
            }
        }
        
        /// <summary>
        /// Foreground overlap destroys the missile on any frame it lasts, not only on the entering
        /// frame.
        /// </summary>
        private void OnTriggerStay2D(Collider2D collision)
        {
            if (collision.gameObject.CompareTag("Foreground"))
            {
                Instantiate(impactEffect, transform.position, Quaternion.identity);
                Destroy(gameObject);
            }
        }
    }
}
