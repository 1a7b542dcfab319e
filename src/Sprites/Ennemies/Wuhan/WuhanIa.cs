/*
 * Runs a flying enemy that rests at a home spot, charges the player while in sight on a timer,
 * then flies back. Update applies the ice-stone slowdown, faces the sprite by path velocity, plays
 * the fly animation away from the spot, and chooses the player or the spot as the target.
 * AttackCoolDown boosts speed for two seconds and then chains GoBack; a player contact during the
 * charge deals 17 damage and cuts straight to GoBack. _isAttacking and _isGoingBack stop Update
 * from overwriting the speed these coroutines change.
 */
using System.Collections;
using Pathfinding;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;

namespace Sprites.Ennemies.Wuhan
{
    public class WuhanIa : MonoBehaviour
    {
        public Transform wuhanSpot;

        public GameObject playerHitEffect;
        /// <summary>
        /// Seconds between charges while the player is in sight, counted in animator-scaled time.
        /// </summary>
        public float startTimeBetweenAttack = 5;

        /// <summary>
        /// Starts at 0, so the first sighting charges at once.
        /// </summary>
        private float _timeBetweenAttack;
        private float _iaSpeed;
        
        private AIPath _aiPath;
        private AIDestinationSetter _aiDestination;

        private Animator _animator;
        private EnnemySystem _ennemySystem;

        private Color32 _oldLightColor;
        /// <summary>
        /// Intensity from Awake; GoBack restores this one, not the value saved at the charge's
        /// start.
        /// </summary>
        private float _oldLightIntensity;
        private float _distanceToSpot;
        /// <summary>
        /// True during a charge; it pauses the cooldown and lets a contact deal damage.
        /// </summary>
        private bool _isAttacking;
        private bool _isGoingBack;

        private Light2D _light2D;

        /// <summary>
        /// Stops a second hit within one charge; GoBack clears it each frame.
        /// </summary>
        private bool _hasAttacked;
        private static readonly int Fly = Animator.StringToHash("Fly");

        private void Awake()
        {
            _light2D = GetComponent<Light2D>();
            
            _aiPath = GetComponent<AIPath>();
            _aiDestination = GetComponent<AIDestinationSetter>();
            _animator = GetComponent<Animator>();
            _ennemySystem = GetComponent<EnnemySystem>();
            _iaSpeed = _aiPath.maxSpeed;
            _oldLightColor = _light2D.color;
            _oldLightIntensity = _light2D.intensity;
        }

        private void Update()
        {
            if (_ennemySystem.GlobalVariables == null || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null)
            {
                return;
            }
            
            // The slowing stone divides path speed by three and plays animations at 0.3 speed;
            // this is reapplied every frame, except for the path speed during a charge or a return
            // trip, whose speed builds on the one they started with.
            if (_ennemySystem.GlobalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                _aiPath.maxSpeed = _isAttacking || _isGoingBack ? _aiPath.maxSpeed : _iaSpeed / 3;
                _animator.speed = 0.3f;
            }
            else
            {
                _aiPath.maxSpeed = _isAttacking || _isGoingBack ? _aiPath.maxSpeed : _iaSpeed;
                _animator.speed = 1f;
            }

            if (!_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_ennemySystem.IsDead)
            {
                _aiPath.canMove = true;
            }
            

            // Facing changes only at a desired x speed of 1 or more either way; moving right gives
            // a negative x scale.
            if (_aiPath.desiredVelocity.x >= 1f)
            {
                transform.localScale = new Vector3(-4.025349f, transform.localScale.y, transform.localScale.z);
            }
            else if (_aiPath.desiredVelocity.x <= -1f)
            {
                transform.localScale = new Vector3(4.025349f, transform.localScale.y, transform.localScale.z);
            }

            _distanceToSpot = Vector3.Distance((Vector2)transform.position, (Vector2)wuhanSpot.position);
            
            // The fly animation is off only within 0.1 units of the spot.
            _animator.SetBool(Fly, !(_distanceToSpot <= 0.1f));

            if (_ennemySystem.PlayerInSight())
            {
                if (_timeBetweenAttack <= 0 && !_isAttacking)
                {
                    // AttackCoolDown runs up to its first yield here, so _isAttacking is already
                    // true when the timer is reset.
                    StartCoroutine(AttackCoolDown());
                    _timeBetweenAttack = startTimeBetweenAttack;
                } else if (!_isAttacking)
                {
                    // Under the ice stone the animator runs at 0.3, so a 5 second wait takes about
                    // 16.7 seconds.
                    _timeBetweenAttack -= Time.deltaTime * _animator.speed;
                }
                
                // Coroutines resume after Update, so during GoBack its spot target overrides this
                // one.
                _aiDestination.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;
                
            }
            else
            {
                _aiDestination.target = wuhanSpot;

            }
        }

        /// <summary>
        /// The charge lasts two seconds: the light turns pink, the target is pinned to the player
        /// and speed rises by 5 per second, so about 10 is gained over the charge.
        /// </summary>
        public IEnumerator AttackCoolDown()
        {
            var oldLightIntensity = _light2D.intensity;
            // Snapshot taken before the boost; the charge adds about 10 on top of it.
            var oldSpeed = _aiPath.maxSpeed;

            _hasAttacked = false;
            
            _light2D.intensity = 1.2f;
            _light2D.color = new Color32(255, 62, 186, 255);

            _isAttacking = true;
            
            var timer = 2f;
            while (timer > 0)
            {
                // The target is pinned each frame, so Update's spot target cannot end the charge.
                _aiDestination.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;

                _aiPath.maxSpeed += 5 * Time.deltaTime;
                
                timer -= Time.deltaTime;
                
                yield return null;
            }
            
            _isAttacking = false;
            _hasAttacked = true;

            _light2D.intensity = oldLightIntensity;
            _light2D.color = _oldLightColor;
            // Speed is restored before GoBack takes its own snapshot, so the return flies at 1.5
            // times the pre-charge speed, e.g. 4 becomes 6.
            _aiPath.maxSpeed = oldSpeed;
            _timeBetweenAttack = startTimeBetweenAttack;

            StartCoroutine(GoBack());
        }

        private IEnumerator GoBack()
        {
            // For four seconds the enemy flies to the spot, resetting the light and _hasAttacked
            // each frame, then turns back toward the player.
            var oldSpeed = _aiPath.maxSpeed;
            _isGoingBack = true;
            
            // After a contact hit the charge boost was never undone, so this multiplies and later
            // restores the boosted speed, until Update resets it to the base.
            _aiPath.maxSpeed *= 1.5f;

            var timer = 4f;
            while (timer > 0)
            {
                _hasAttacked = false;
                _light2D.color = _oldLightColor;
                _light2D.intensity = _oldLightIntensity;
                _aiDestination.target = wuhanSpot;
                
                timer -= Time.deltaTime;
                
                yield return null;
            }

            _aiPath.maxSpeed = oldSpeed;
            _isGoingBack = false;
            _aiDestination.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;

            _isAttacking = false;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Damage lands only during a charge and at most once per charge.
            if (!collision.gameObject.CompareTag("Player") || _hasAttacked || !_isAttacking)
            {
                return;
            }

            Instantiate(playerHitEffect, collision.transform.position, Quaternion.identity);

            _hasAttacked = true;
            _isAttacking = false;
            
            _ennemySystem.GlobalVariables.GetPlayerSystem().TakeDamage(17);

            _aiDestination.target = wuhanSpot;
            
            // Stops the charge and any running return before a fresh GoBack starts.
            StopAllCoroutines();
            StartCoroutine(GoBack());
        }
    }
}
