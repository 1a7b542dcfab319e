/*
 * Runs a segmented worm whose head chases the player with A*, while optional body and rear
 * segments trail it, and which makes a 1.2 second dash at random intervals. Update retargets the
 * player each frame, stops early beyond 50 units of path, counts down the cooldown, starts Attack
 * within 10 units, then turns head and segments toward the target. Attack swaps the material and
 * lights, doubles the path speed and opens _canAttack; a player contact in that window deals 25
 * damage, stops the coroutine and restores the same state Attack restores at its end.
 */
using System.Collections;
using Pathfinding;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Sprites.Ennemies.Worm
{
    public class WormIa : MonoBehaviour
    {
        /// <summary>
        /// Optional trailing segments, each with its own Light2D that glows only while attacking.
        /// </summary>
        public GameObject body;
        public GameObject rear;
        /// <summary>
        /// The head is placed on this object's position in Awake.
        /// </summary>
        public GameObject parent;

        public Material idleMaterial;
        public Material attackMaterial;
      
        
        private EnnemySystem _ennemySystem;
        
        private AIDestinationSetter _aiDestinationSetter;

        /// <summary>
        /// Seconds until the next dash; the integer Random.Range(4, 7) gives 4, 5 or 6.
        /// </summary>
        private float _cooldown;

        private AIPath _aiPath;
        
        /// <summary>
        /// Open only during the dash; it gates contact damage and keeps a second Attack from
        /// starting.
        /// </summary>
        private bool _canAttack;

        private Light2D _light2D;

        private Animator _animator;

        /// <summary>
        /// Light colour and path speed saved when a dash starts and restored when it ends or hits.
        /// </summary>
        private Color _oldLight;
        private float _oldSpeed;
        private SpriteRenderer _spriteRenderer;


        private void Awake()
        {
            _ennemySystem = GetComponent<EnnemySystem>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _spriteRenderer.material = idleMaterial;
            _animator = GetComponent<Animator>();
            _light2D = GetComponent<Light2D>();
            _canAttack = false;
            _aiPath = GetComponent<AIPath>();
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _cooldown = Random.Range(4, 7);

            transform.position = parent.transform.position;
        }

        private void Update()
        {
            if (_ennemySystem.GlobalVariables.GetPlayerSystem() == null)
            {
                return;
            }

            _aiDestinationSetter.target = _ennemySystem.GlobalVariables.GetPlayerSystem().gameObject.transform;

            // Beyond 50 units of path nothing else runs, so the cooldown does not tick while the
            // worm is far away.
            if (_aiPath.remainingDistance > 50f)
            {
                return;
            }
            
            // Nothing in this code sets canMove false; it is only turned on again outside the Hit
            // animation.
            if (!_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit"))
            {
                _aiPath.canMove = true;
            }

            // StartCoroutine runs Attack up to its first yield, which already sets _canAttack, so
            // this cannot start twice; while attacking the else branch still ticks the cooldown,
            // but Attack resets it.
            if (_aiPath.remainingDistance < 10 && _cooldown <= 0 && !_canAttack)
            {
                StartCoroutine(Attack());
            }
            else
            {
                _cooldown -= Time.deltaTime;
            }
            
            Vector2 direction = (Vector2)_aiDestinationSetter.target.position - (Vector2)transform.position;
            direction.Normalize();
            // The rotation is angle + 270 degrees, which turns the sprite's local up axis toward
            // the target; a target straight to the right (angle 0) gives 270.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            transform.rotation = Quaternion.Euler(Vector3.forward * (180 + (angle + 90)));

            if (body != null)
            {
                body.transform.rotation = Quaternion.Euler(Vector3.forward * (180 + (angle + 90)));
                // Each frame the body closes 15% of its gap to the head and the rear 10%, so the
                // rear lags further behind.
                body.transform.position = Vector3.Lerp(body.transform.position, transform.position, 0.15f);

            }

            // Only the rear follows, so a missing rear can return here.
            if (rear == null)
            {
                return;
            }
            
            rear.transform.rotation = Quaternion.Euler(Vector3.forward * (180 + (angle + 90)));
            rear.transform.position = Vector3.Lerp(rear.transform.position, transform.position, 0.1f);

        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Touching the player outside a dash does nothing.
            if (!collision.CompareTag("Player") || !_canAttack)
            {
                return;
            }
            
            // Stops Attack early so its own ending does not run; the lines below repeat that
            // ending.
            StopAllCoroutines();
            _ennemySystem.GlobalVariables.GetPlayerSystem().TakeDamage(25);

            _cooldown = Random.Range(4, 7);
            _aiPath.maxSpeed = _oldSpeed;
            // Intensity returns to 1 rather than a saved value.
            _light2D.intensity = 1f;
            _light2D.color = _oldLight;
            _spriteRenderer.material = idleMaterial;
            _canAttack = false;

            if (body != null)
            {
                body.GetComponent<Light2D>().enabled = false;
            }

            if (rear != null)
            {
                rear.GetComponent<Light2D>().enabled = false;
            }
        }
        
        private IEnumerator Attack()
        {
            _spriteRenderer.material = attackMaterial;
            _oldLight = _light2D.color;
            _oldSpeed = _aiPath.maxSpeed;
            var timer = 1.2f;
            
            if (body != null)
            {
                body.GetComponent<Light2D>().enabled = true;
            }

            if (rear != null)
            {
                rear.GetComponent<Light2D>().enabled = true;
            }

            // Dash look: pink light at 1.3 intensity and double path speed.
            _light2D.color = new Color(1f, 0.56f, 0.95f, 1f);
            _light2D.intensity = 1.3f;
            _aiPath.maxSpeed *= 2;
            
            while (timer > 0)
            {
                // The worm keeps turning toward the player during the dash only within 15 units.
                if (_aiPath.remainingDistance < 15f && _ennemySystem.GlobalVariables.GetPlayerSystem() != null)
                {
                    Vector2 direction = (Vector2)_aiDestinationSetter.target.position - (Vector2)transform.position;
                    direction.Normalize();
                    float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                    
                    transform.rotation = Quaternion.Euler(Vector3.forward * (180 + (angle + 90)));
                    
                    if (body != null)
                    {
                        body.transform.rotation = Quaternion.Euler(Vector3.forward * (180 + (angle + 90)));
                    }
                    
                    if (rear != null)
                    {
                        rear.transform.rotation = Quaternion.Euler(Vector3.forward * (180 + (angle + 90)));
                    }
                }
                
                timer -= Time.deltaTime;
                // Set on every pass, including the first one that runs inside StartCoroutine.
                _canAttack = true;
                
                yield return null;
            }

            // The dash ended without a hit: a new 4 to 6 second cooldown and the idle look.
            _cooldown = Random.Range(4, 7);
            _aiPath.maxSpeed = _oldSpeed;
            _light2D.intensity = 1f;
            _light2D.color = _oldLight;
            _spriteRenderer.material = idleMaterial;
            _canAttack = false;

            if (body != null)
            {
                body.GetComponent<Light2D>().enabled = false;
            }

            if (rear != null)
            {
                rear.GetComponent<Light2D>().enabled = false;
            }
        }
    }
}
