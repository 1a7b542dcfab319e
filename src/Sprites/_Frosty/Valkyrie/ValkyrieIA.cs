/*
 * Drives a melee enemy that patrols until the player comes within 15 units, then chases with A*
 * pathfinding, raises a shield when arrows are near, and strikes on a random timer. Update returns
 * early beyond 100 units. Between 15 and 100 units it keeps chasing until the track cooldown runs
 * out, then hands movement back to patrol. Within 15 units it reapplies the icestone slowdown,
 * retargets the player, and sets IsProtecting on the shared EnnemySystem from an arrow overlap
 * circle. The Attack coroutine opens a window in which the first player trigger contact deals 27
 * damage and closes the window.
 */
using System;
using System.Collections;
using Pathfinding;
using Sprites._Main_character.Scripts;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Sprites._Frosty.Valkyrie
{
    public class ValkyrieIa : MonoBehaviour
    {
        
        public float startTimeBetweenAttack = 4f;
        /// <summary>
        /// Centre of the 4-unit circle that looks for arrowsLayer colliders to decide whether the
        /// shield is raised.
        /// </summary>
        public Transform arrowsCheckerPos;
        public LayerMask arrowsLayer;
        
        // Ennemy crap
        private AIPath _aiPath;
        private Animator _animator;
        private Ennemies.EnnemySystem _ennemySystem;
        private Rigidbody2D _rigidbody2D;
        private AIDestinationSetter _aiDestinationSetter;
        private Ennemies.PatrolScript _patrolScript;
        
        /// <summary>
        /// Holds at most two results. Any count above zero raises the shield, so this small
        /// non-allocating buffer is enough.
        /// </summary>
        private readonly Collider2D[] _arrowsInProximity = new Collider2D[2];
        //TrackPlayers
        private float _iaSpeed;
        private float _timeBetweenAttack;
        private float _trackCooldown = 10f;
        
        // Ia crap
        private float _distanceToPlayer;
        private bool _isAttacking;
        
        private static readonly int Speed = Animator.StringToHash("Speed");
        private static readonly int Attack1 = Animator.StringToHash("Attack");
        private static readonly int Protect = Animator.StringToHash("Protect");

        private void Awake()
        {
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _ennemySystem = GetComponent<Ennemies.EnnemySystem>();
            _animator = GetComponent<Animator>();
            _aiPath = GetComponent<AIPath>();
            _patrolScript = GetComponent<Ennemies.PatrolScript>();
            _patrolScript.enabled = true;
            _iaSpeed = _aiPath.maxSpeed;
            // Patrol runs from the start with AIPath disabled, so only patrol moves the Valkyrie
            // until the player first comes within 15 units.
            _aiPath.enabled = false;
        }

        void Update()
        {
            if (_ennemySystem.GlobalVariables == null || _ennemySystem.WhatIsCurrentHealth() <= 0 ||
                _ennemySystem.GlobalVariables.GetPlayerGameObject() == null)
            {
                return;
            }
            _distanceToPlayer = Vector2.Distance(transform.position, _ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position);
            if (_distanceToPlayer > 100f)
            {
                _aiPath.canMove = false;
                return;
            }
            if (_distanceToPlayer > 15f)
            {
                // Once the player steps past 15 units, the cooldown that was held at 10 counts
                // down. For those 10 seconds the chase continues with the last path settings, and
                // then "?" shows and patrol takes over.
                if (_patrolScript.enabled || _trackCooldown > 0f)
                {
                    _animator.SetFloat(Speed, 10f);
                    _trackCooldown -= Time.deltaTime;
                    return;
                }
                // This runs once per loss of the player, since patrol is enabled right after and
                // the branch above returns from then on.
                _aiPath.enabled = false;
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform,"?", new Color32(241, 230, 255, 255), 16, false);
                _patrolScript.enabled = true;
                return;
            }

            // Icestone slow-motion effect
            if (_ennemySystem.GlobalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                _aiPath.maxSpeed = _iaSpeed / 3;
                _animator.speed = 0.3f;
            }
            else
            {
                _aiPath.maxSpeed = _iaSpeed;
                _animator.speed = 1f;
            }
            
            // Holding the cooldown at 10 on every close frame means the grace period always starts
            // fresh when the player leaves.
            _trackCooldown = 10f;
            if (_patrolScript.enabled)
            {
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform,"!", new Color32(241, 230, 255, 255), 16, false);
            }
            
            _aiPath.enabled = true;
            _patrolScript.enabled = false;
            _aiDestinationSetter.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;
            _animator.SetFloat(Speed, Math.Abs(_aiPath.velocity.x));
            // This canMove is replaced further down by a check without the attack and death terms,
            // but only on frames that pass the range and attack test.
            _aiPath.canMove = !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_ennemySystem.IsDead && !_isAttacking;
            
            // The shield only goes up outside an attack. The flag is rewritten every frame, so it
            // drops as soon as no arrow is within 4 units.
            if (!_isAttacking && Physics2D.OverlapCircleNonAlloc(arrowsCheckerPos.position, 4f, _arrowsInProximity, arrowsLayer) > 0)
            {
                _animator.SetBool(Protect, true);
                _ennemySystem.IsProtecting = true;
            }
            else
            {
                _animator.SetBool(Protect, false);
                _ennemySystem.IsProtecting = false;
            }

            // A distance of exactly 15 passes the range check above but returns here, so the
            // Valkyrie chases and shields without turning or attacking.
            if (!(_distanceToPlayer < 15f) || _isAttacking)
            {
                return;
            }

            if (_aiPath.velocity.x >= 0.05f)
            {
                transform.eulerAngles = new Vector3(0, 0, 0);
            }
            else if (_aiPath.velocity.x <= -0.05f)
            {
                transform.eulerAngles = new Vector3(0, -180, 0);
            }
            
            _aiPath.canSearch = true;
            _aiPath.canMove = !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit");
            if (_timeBetweenAttack <= 0f && !_isAttacking && _ennemySystem.WhatIsCurrentHealth() > 0)
            {
                StartCoroutine(Attack());
            }
            else
            {
                // Scaled by animator speed, so under icestone the countdown runs at 0.3 of real
                // time.
                _timeBetweenAttack -= Time.deltaTime * _animator.speed;
            }
        }
        
        
        private IEnumerator Attack()
        {
                    _isAttacking = true;
                    // The default 4 gives 4 to 6 seconds. The countdown resumes only after
                    // _isAttacking clears, because Update returns earlier while it is set.
                    _timeBetweenAttack = Random.Range(startTimeBetweenAttack, startTimeBetweenAttack + 2);
                    _aiPath.canMove = false;
                    _rigidbody2D.velocity = Vector2.zero;
                    // The Valkyrie stands still for 0.2 seconds before the Attack trigger, and the
                    // damage window stays open 0.8 seconds after it.
                    yield return new WaitForSeconds(0.2f);
                    _animator.SetTrigger(Attack1);
                    yield return new WaitForSeconds(0.8f);
                    _isAttacking = false;
                    _aiPath.canMove = true;
        }
        
        /// <summary>
        /// Clearing _isAttacking on contact limits each attack to one hit of 27 damage.
        /// </summary>
        void OnTriggerEnter2D(Collider2D other)
        {
            if (!other.CompareTag("Player") || !_isAttacking)
            {
                return;
            }
            other.GetComponent<PlayerSystem>().TakeDamage(27);
            _isAttacking = false;
        }
        
        
        /// <summary>
        /// Stay covers a player who was already overlapping the trigger when the window opened,
        /// which Enter alone would miss.
        /// </summary>
        void OnTriggerStay2D(Collider2D other)
        {
            if (!other.CompareTag("Player") || !_isAttacking)
            {
                return;
            }
            other.GetComponent<PlayerSystem>().TakeDamage(27);
            _isAttacking = false;
        }

    }
}
