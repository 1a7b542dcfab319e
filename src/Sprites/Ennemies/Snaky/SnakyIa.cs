/*
 * Drives a ground enemy that patrols sideways and switches to A* chasing when its
 * AIDestinationSetter target is close. Awake caches components, the base path speed and each child
 * light's intensity. Each frame, Update ticks the bite cooldown, applies the ice-stone slowdown,
 * flips the sprite toward its movement, then picks chase, patrol or standstill by distance, and
 * last darkens lights and stops movement while hit or dead. OnTriggerEnter2D reverses the patrol
 * on patrol or foreground colliders and bites the player once the cooldown is spent. _isColliding
 * is cleared by Update, so at most one trigger per frame gets past the guard.
 */
using System.Collections.Generic;
using Sprites._Main_character.Scripts;
using Pathfinding;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Sprites.Ennemies.Snaky
{
    public class SnakyIa : MonoBehaviour
    {
        public AIPath aipath;
        public int ennemyDamage;
        /// <summary>
        /// Value the cooldown restarts at after a bite; it counts down in animator-scaled seconds,
        /// so under the ice stone it lasts about 3.3 times longer.
        /// </summary>
        public float startTimeBetweenAttack;

        private static readonly int IsAttacking = Animator.StringToHash("isAttacking");

        /// <summary>
        /// Starts at 0, so the first player contact bites at once.
        /// </summary>
        private float _timeBetweenAttack;
        /// <summary>
        /// Set by the first trigger that passes the guard and cleared at the top of Update; a later
        /// trigger in the same frame, even the player's, is ignored.
        /// </summary>
        private bool _isColliding;
        /// <summary>
        /// Base maxSpeed from Awake; the ice stone divides this value, not the current one, so the
        /// slowdown never compounds.
        /// </summary>
        private float _iaSpeed;
        private Animator _animator;
        private PlayerSystem _playerSystem;
        private StoneSystem _stoneSystem;
        private EnnemySystem _ennemySystem;
        private Rigidbody2D _rigidbody2D;
        /// <summary>
        /// True while patrolling; a change of this flag is what shows the "!" or "?" text.
        /// </summary>
        private bool _isAlreadyPatrolling;
        private GameManager _gameManager;
        /// <summary>
        /// Patrol sign, +1 moving right and -1 moving left; the trigger handler negates it.
        /// </summary>
        private float _direction;
        private AIDestinationSetter _aiDestinationSetter;
        private readonly Dictionary<Light2D, float> _oldLightIntensity = new Dictionary<Light2D, float>();

        private void Awake()
        {
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _gameManager = FindObjectOfType<GameManager>();
            _ennemySystem = GetComponent<EnnemySystem>();
            _playerSystem = FindObjectOfType<PlayerSystem>();
            _stoneSystem = FindObjectOfType<StoneSystem>();
            _animator = GetComponent<Animator>();
            _iaSpeed = aipath.maxSpeed;
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _isAlreadyPatrolling = true;
            // An x scale of 2.7155 gives a direction of -1, so the first patrol heads left.
            _direction = -Mathf.Sign(transform.localScale.x);
            
            // Each child light's intensity is kept, and each light is restored to its own.
            foreach (var light2D in gameObject.GetComponentsInChildren<Light2D>())
            {
                _oldLightIntensity[light2D] = light2D.intensity;
            }
        }

        [System.Obsolete]
        private void Update()
        {
            // PlayerSystem is looked up once in Awake; without it the enemy does nothing.
            if (_playerSystem == null)
            {
                return;
            }
            
            _isColliding = false;
            // The bite cooldown runs every frame; the ice stone slows it with the animator.
            _timeBetweenAttack -= Time.deltaTime * _animator.speed;

            // The distance branch below can re-enable aipath later in the same frame.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") || _animator.GetCurrentAnimatorStateInfo(0).IsTag("Dead"))
            {
                aipath.enabled = false;
                _rigidbody2D.velocity = Vector2.zero;
            }
            else
            {
                aipath.enabled = true;
            }

            // With a base speed of 6, the path speed drops to 2 and animations play at 0.3.
            if (_stoneSystem.GetCurrentStone() == "icestone")
            {
                aipath.maxSpeed = _iaSpeed / 3;
                _animator.speed = 0.3f;
            }
            else
            {
                aipath.maxSpeed = _iaSpeed;
                _animator.speed = 1f;
            }

            // When chasing, facing follows the path's desired velocity; when patrolling, the
            // body's actual velocity. Within ±0.01 the current facing is kept, and positive x
            // movement gives a positive x scale.
            if (!_isAlreadyPatrolling)
            {
                if (aipath.desiredVelocity.x >= 0.01f)
                {
                    transform.localScale = new Vector3(2.715501f, transform.localScale.y, transform.localScale.z);
                }
                else if (aipath.desiredVelocity.x <= -0.01f)
                {
                    transform.localScale = new Vector3(-2.715501f, transform.localScale.y, transform.localScale.z);
                }
            }
            else
            {
                if (_rigidbody2D.velocity.x >= 0.01f)
                {
                    transform.localScale = new Vector3(2.715501f, transform.localScale.y, transform.localScale.z);
                }
                else if (_rigidbody2D.velocity.x <= -0.01f)
                {
                    transform.localScale = new Vector3(-2.715501f, transform.localScale.y, transform.localScale.z);
                }
            }


            // Distance in the XY plane only; the target must be set, or this throws.
            var distance = Vector3.Distance((Vector2)transform.position, (Vector2)_aiDestinationSetter.target.transform.position);

            // Under 20 units it chases, from 20 to under 200 it patrols, and from 200 on it stands
            // still.
            if (distance < 20)
            {
                aipath.enabled = true;
                aipath.canMove = true;
                aipath.canSearch = true;

                // Only on the switch from patrol to chase: shows "!" and clears the patrol
                // velocity so the path takes over.
                if (_isAlreadyPatrolling)
                {
                    _gameManager.ShowNewTextDamage(transform, "!", new Color32(241, 230, 255, 255), 16, false);
                    _rigidbody2D.velocity = Vector2.zero;
                }

                _isAlreadyPatrolling = false;
            } else if (distance >= 20 && distance < 200)
            {
                // Only on the switch from chase to patrol: the patrol resumes in the direction the
                // sprite faces and shows "?".
                if (!_isAlreadyPatrolling)
                {
                    _direction = -Mathf.Sign(transform.localScale.x);
                    _gameManager.ShowNewTextDamage(transform, "?", new Color32(241, 230, 255, 255), 16, false);
                }
                
                // The velocity is scaled by the frame time: at 60 fps it is 50/60, about 0.83
                // units per second.
                _rigidbody2D.velocity = new Vector2(_direction * Time.deltaTime * 50, 0);
                
                _isAlreadyPatrolling = true;

                aipath.enabled = false;
                aipath.canSearch = false;
            } else
            {
                // Out of range: no movement and no path searching.
                _rigidbody2D.velocity = Vector2.zero;
                aipath.canSearch = false;

                aipath.enabled = false;
            }
            
            // Lights go dark and movement stops while hit or dead, overriding the patrol velocity
            // and the chase set above.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") || _ennemySystem.IsDead)
            {
                // Each child light goes dark; the stored intensities bring them back once the
                // enemy is no longer hit or dead.
                aipath.enabled = false;
                foreach (var light2D in gameObject.GetComponentsInChildren<Light2D>())
                {
                    light2D.intensity = 0;
                }
                
                _rigidbody2D.velocity = Vector2.zero;
            }
            else
            {
                foreach (var light2D in gameObject.GetComponentsInChildren<Light2D>())
                {
                    light2D.intensity = _oldLightIntensity[light2D];
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Checked before the guard, so every such trigger flips the patrol, and canMove false
            // stops the path follower until the chase branch turns it back on.
            if (collision.CompareTag("Patrol Collider") || collision.CompareTag("Foreground"))
            {
                _direction = -_direction;
                aipath.canMove = false;
            }
                
                
            if (_isColliding)
            {
                return;
            }

            // Any trigger reaching this point, player or not, uses up this frame's slot.
            _isColliding = true;

            // The cooldown runs in Update and restarts on a bite only.
            if (_timeBetweenAttack <= 0)
            {
                if (collision.CompareTag("Player"))
                {
                    collision.GetComponent<PlayerSystem>().TakeDamage(ennemyDamage);
                    GetComponent<Animator>().SetTrigger(IsAttacking);
                    // Restarting the cooldown here only, not on every touch, means a player
                    // staying in contact is bitten again only after it runs out.
                    _timeBetweenAttack = startTimeBetweenAttack;
                }
            }
        }
    }
}
