/*
 * Drives a ranged enemy that stays dormant until the player first comes within 10 units while it
 * is at full health. After that it chases the player with A* pathfinding and fires missiles on a
 * random timer. Update stops early when the globals, the player or health are missing, stops
 * moving beyond 75 units, and returns to the patrol script once line of sight has been lost for
 * longer than the track cooldown. While the player is seen, AttackCoolDown sets _isAttacking,
 * which pauses pathing during the missile windup.
 */
using System;
using System.Collections;
using Pathfinding;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Sprites._Frosty.Statue
{
    public class StatueIa : MonoBehaviour
    {
        
        // Missile crap
        public float startTimeBetweenAttack = 0f;
        public GameObject missileSprite;
        public Transform missileTransform;
        
        // Pathfind crap
        private AIPath _aipath;
        private Ennemies.PatrolScript _patrolScript;
        private AIDestinationSetter _aiDestinationSetter;
        private Animator _animator;
        private Ennemies.EnnemySystem _ennemySystem;
        private Rigidbody2D _rigidbody2D;
        private BoxCollider2D _boxCollider2D;
        //TrackPlayers
        private float _timeBetweenAttack;
        private float _distanceToPlayer;
        private float _iaSpeed;
        /// <summary>
        /// Seconds of lost sight before patrol resumes. It starts at 2 and is refilled to 10 only
        /// when sight returns during patrol, so a loss that ends before patrol leaves it partly
        /// spent.
        /// </summary>
        private float _trackCooldown = 2f;
        private bool _isAttacking;
        
        // Activation crap
        private bool _isActivated;
        
        private static readonly int Attack = Animator.StringToHash("Attack");
        private static readonly int Activate = Animator.StringToHash("Activate");
        void Awake()
        {
            _boxCollider2D = GetComponent<BoxCollider2D>();
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _aipath = GetComponent<AIPath>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _ennemySystem = GetComponent<Ennemies.EnnemySystem>();
            _animator = GetComponent<Animator>();
            _patrolScript = GetComponent<Ennemies.PatrolScript>();
            // _iaSpeed keeps the configured top speed, so the icestone branch can use a third of
            // it and later put it back.
            _iaSpeed = _aipath.maxSpeed;
            _patrolScript.enabled = false;
            _isActivated = false;
            _timeBetweenAttack = startTimeBetweenAttack;
        }

        void Update()
        {
            if (_ennemySystem.GlobalVariables == null || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null 
                                                      || _ennemySystem.WhatIsCurrentHealth() <= 0)
            {
                return;
            }
            
            _distanceToPlayer = Vector2.Distance(transform.position, _ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position);
            
            // Activate Stone Statue if the character is close enough
            if (!_isActivated && _ennemySystem.WhatIsCurrentHealth() == _ennemySystem.maxHealth)
            {
                // Only a statue still at full health waits here. One damaged before activation
                // skips this block and acts as active without the trigger or the "!" text, while
                // _isActivated stays false.
                if (!(_distanceToPlayer < 10f))
                {
                    return;
                }
                _animator.SetTrigger(Activate);
                _isActivated = true;
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform,"!", new Color32(255, 218, 98, 255), 16, false);
                return;
            }

            if (_distanceToPlayer > 75f )
            {
                _aipath.canMove = false;
                return;
            }

            if (!_ennemySystem.PlayerInSight())
            {
                // Trace: on the first loss of sight the initial 2 seconds run down while the old
                // target is kept. Then "?" shows and patrol is enabled once, and later frames
                // return here because patrol is on.
                if (_patrolScript.enabled || _trackCooldown > 0f)
                {
                    _trackCooldown -= Time.deltaTime;
                    return;
                }
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform,"?", new Color32(241, 230, 255, 255), 16, false);
                _patrolScript.enabled = true;
                return;
            }
            
            if (_patrolScript.enabled)
            {
                // Regaining sight from patrol refills the lost-sight allowance to 10 seconds and
                // shows "!" only on that frame.
                _trackCooldown = 10f;
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform,"!", new Color32(241, 230, 255, 255), 16, false);
            }
            _patrolScript.enabled = false;
            
            _aiDestinationSetter.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;
            
            // Icestone slow-motion effect
            if (_ennemySystem.GlobalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                _aipath.maxSpeed = _iaSpeed / 3;
                _animator.speed = 0.3f;
            }
            else
            {
                _aipath.maxSpeed = _iaSpeed;
                _animator.speed = 1f;
            }
            // Within 5 units the box collider becomes a trigger, so it no longer physically blocks
            // the player.
            if (_distanceToPlayer < 5f)
            {
                _boxCollider2D.isTrigger = true;
            }
            else
            {
                _boxCollider2D.isTrigger = false;
            }
            
            // Movement pauses during any animation tagged "Hit" on layer 0, after death, and for
            // the whole attack.
            _aipath.canMove = !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_ennemySystem.IsDead && !_isAttacking;
           

            // A dead zone of ±0.01 keeps the current facing when nearly still, and a y rotation of
            // -180 mirrors the sprite to face left.
            if (_aipath.velocity.x >= 0.01f)
            {
                transform.eulerAngles = new Vector3(0, 0, 0);
            }
            else if (_aipath.velocity.x <= -0.01f)
            {
                transform.eulerAngles = new Vector3(0, -180, 0);
            }
            // Disabling AIPath stops path updates during the attack, and the early return keeps
            // the attack timer from counting down until the attack ends.
            _aipath.enabled = !_isAttacking;
            if (_isAttacking) { return;}
            _aipath.canSearch = true;
            if (_timeBetweenAttack <= 0f && !_isAttacking && _ennemySystem.WhatIsCurrentHealth() > 0)
            {
                StartCoroutine(AttackCoolDown());
            }
            
            else
            {
                // The countdown is scaled by animator speed, so under icestone (0.3) a 3-second
                // wait takes 10 seconds of real time.
                _timeBetweenAttack -= Time.deltaTime * _animator.speed;
            }
        }

        private IEnumerator AttackCoolDown()
        {
            _rigidbody2D.velocity = Vector2.zero;
                _isAttacking = true;
                // The next delay is drawn as the attack starts; with startTimeBetweenAttack 3 it
                // lies between 2 and 4 seconds.
                _timeBetweenAttack = Random.Range(startTimeBetweenAttack - 1f, startTimeBetweenAttack + 1f);
                _animator.SetTrigger(Attack);
                _aipath.maxSpeed = 0f;
                _aipath.maxAcceleration = 0f;
                _aipath.canMove = false;
                _aipath.canSearch = false;
                // The missile appears 0.3 seconds after the Attack trigger, while speed,
                // acceleration, movement and search stay zeroed or off.
                yield return new WaitForSeconds(0.3f);
                Instantiate(missileSprite, missileTransform.position, Quaternion.identity);
                // These fixed values end the attack. The next chasing Update overwrites maxSpeed
                // with _iaSpeed or its third, but maxAcceleration stays at 8.
                _aipath.maxAcceleration = 8f;
                _aipath.maxSpeed = 6f;
                _aipath.canSearch = true;
                _aipath.canMove = true;
                _isAttacking = false;
            
        }
        
    }
}
