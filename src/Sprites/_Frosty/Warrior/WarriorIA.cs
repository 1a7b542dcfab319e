/*
 * Drives a melee enemy that patrols until the player comes within 15 units, then chases with A*
 * pathfinding and lunges on a random timer, grabbing the player on a hit. Update returns early
 * beyond 100 units. Between 15 and 100 units it keeps chasing until the track cooldown expires,
 * then hands movement back to the patrol script. Within 15 units it reapplies the icestone
 * slowdown, retargets the player, turns toward its velocity and counts down to the next attack.
 * The Attack coroutine keeps _isAttacking set for about 1.1 seconds, and the first player contact
 * in that time applies 24 damage plus Grabbed.
 */
using System;
using System.Collections;
using Pathfinding;
using Sprites._Main_character.Scripts;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Sprites._Frosty.Warrior
{
    public class WarriorIa : MonoBehaviour
    {
        public float startTimeBetweenAttack = 4f;
        
        // Ennemy crap
        private AIPath _aiPath;
        private Animator _animator;
        private Ennemies.EnnemySystem _ennemySystem;
        private Rigidbody2D _rigidbody2D;
        private AIDestinationSetter _aiDestinationSetter;
        private Ennemies.PatrolScript _patrolScript;

        //TrackPlayers
        private float _iaSpeed;
        private float _timeBetweenAttack;
        /// <summary>
        /// Seconds the chase keeps going after the player moves past 15 units, before patrol
        /// resumes.
        /// </summary>
        private float _trackCooldown = 10f;
        
        // Ia crap
        private float _distanceToPlayer;
        private bool _isAttacking;
        
        private static readonly int Speed = Animator.StringToHash("Speed");
        private static readonly int Attack1 = Animator.StringToHash("Attack");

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
            // AIPath starts disabled, so the patrol script alone moves the Warrior until the
            // player first comes within 15 units.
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
            // Beyond 100 units only canMove is cleared, and the patrol and path states are not
            // touched.
            if (_distanceToPlayer > 100f)
            {
                _aiPath.canMove = false;
                return;
            }
            if (_distanceToPlayer > 15f)
            {
                // Trace: the player walks from 12 to 20 units away, and the cooldown counts down
                // from 10 while the path still targets the player. After about 10 seconds this
                // check fails and the branch below switches to patrol.
                if (_patrolScript.enabled || _trackCooldown > 0f)
                {
                    _animator.SetFloat(Speed, 10f);
                    _trackCooldown -= Time.deltaTime;
                    return;
                }
                // Turning AIPath off hands movement to the patrol script. The "?" shows once
                // because patrol is enabled right after.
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
            
            // The track cooldown resets while the player is near. The "!" only shows on the frame
            // it switches from patrol to chase.
            _trackCooldown = 10f;
            if (_patrolScript.enabled)
            {
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform,"!", new Color32(241, 230, 255, 255), 16, false);
            }
            
            _aiPath.enabled = true;
            _patrolScript.enabled = false;
            _aiDestinationSetter.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;
            // The animator Speed parameter follows the absolute horizontal path velocity, so
            // moving left or right drives it alike.
            _animator.SetFloat(Speed, Math.Abs(_aiPath.velocity.x));
            // Movement stops during a "Hit"-tagged state on layer 0, after death, and while
            // attacking.
            _aiPath.canMove = !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_ennemySystem.IsDead && !_isAttacking;
            
            // A distance of exactly 15 passes the range check above but returns here, so the
            // Warrior chases without turning or attacking.
            if (!(_distanceToPlayer < 15f) || _isAttacking)
            {
                return;
            }

            // A dead zone of ±0.05 keeps the current facing when nearly still, and a y rotation of
            // -180 mirrors it to the left.
            if (_aiPath.velocity.x >= 0.05f)
            {
                transform.eulerAngles = new Vector3(0, 0, 0);
            }
            else if (_aiPath.velocity.x <= -0.05f)
            {
                transform.eulerAngles = new Vector3(0, -180, 0);
            }
            
            _aiPath.canSearch = true;
            // Not attacking here, so only the "Hit" state still stops movement.
            _aiPath.canMove = !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit");
            if (_timeBetweenAttack <= 0f && !_isAttacking && _ennemySystem.WhatIsCurrentHealth() > 0)
            {
                StartCoroutine(Attack());
            }
            else
            {
                // Scaled by animator speed, so under icestone a 4-second countdown takes about
                // 13.3 seconds.
                _timeBetweenAttack -= Time.deltaTime * _animator.speed;
            }
        }
        
        
        private IEnumerator Attack()
        {
                    _isAttacking = true;
                    // The next attack comes after a random 4 to 6 seconds with the default
                    // setting, counted once this one has hit or ended.
                    _timeBetweenAttack = Random.Range(startTimeBetweenAttack, startTimeBetweenAttack + 2);
                    _aiPath.canMove = false;
                    _rigidbody2D.velocity = Vector2.zero;
                    // The Warrior stops for 0.2 seconds before the Attack trigger, and the damage
                    // window then lasts 0.9 seconds, about 1.1 seconds in all.
                    yield return new WaitForSeconds(0.2f);
                    _animator.SetTrigger(Attack1);
                    yield return new WaitForSeconds(0.9f);
                    _isAttacking = false;
                    _aiPath.canMove = true;
        }
        
        /// <summary>
        /// Clearing _isAttacking on contact allows one hit of 24 damage plus Grabbed per attack.
        /// The coroutine still restores canMove when its wait ends.
        /// </summary>
        void OnTriggerEnter2D(Collider2D other)
        {
            if (!other.CompareTag("Player") || !_isAttacking)
            {
                return;
            }
            other.GetComponent<PlayerSystem>().TakeDamage(24);
            other.GetComponent<PlayerSystem>().Grabbed();
            _isAttacking = false;
        }
        
        /// <summary>
        /// Stay covers a player who was already overlapping when the window opened, which Enter
        /// alone would miss.
        /// </summary>
        void OnTriggerStay2D(Collider2D other)
        {
            if (!other.CompareTag("Player") || !_isAttacking)
            {
                return;
            }
            other.GetComponent<PlayerSystem>().TakeDamage(24);
            other.GetComponent<PlayerSystem>().Grabbed();
            _isAttacking = false;
        }


    }
}
