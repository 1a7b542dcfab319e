/*
 * Drives a ranged enemy that shoots at the player while it can see them and goes back to
 * patrolling after losing sight. Each frame, Update first checks the enemy's own EnnemySystem: the
 * enemy must be alive, the player must be present and within 100 units. It then either runs down
 * the lost-sight timer, or points the A* AIPath at the player, scales speed for the ice stone, and
 * fires a bullet prefab whenever the attack timer runs out. PatrolScript turns on only after that
 * timer expires and turns off as soon as the player is seen again.
 */
using System;
using Pathfinding;
using UnityEngine;

namespace Sprites.Ennemies.Compi
{
    public class CompiIa : MonoBehaviour
    {
        private AIPath _aipath;
        private AIDestinationSetter _aiDestinationSetter;
        /// <summary>
        /// Seconds the player may stay out of sight before patrol starts; reset to 10 on every
        /// frame the player is seen.
        /// </summary>
        private float _trackCooldown = 10f;
        
        public float startTimeBetweenAttack;
        private float _timeBetweenAttack;
        public GameObject bulletSprite;
        public Transform bulletTransform;
        private float _distanceToPlayer;

        private static readonly int Speed = Animator.StringToHash("Speed");
        private static readonly int IsAttacking = Animator.StringToHash("isAttacking");
        private EnnemySystem _ennemySystem;
        private Animator _animator;

        /// <summary>
        /// Base max speed read in Awake, so the ice-stone slowdown divides this value instead of
        /// compounding on the current one.
        /// </summary>
        private float _iaSpeed;

        private PatrolScript _patrolScript;

        /// <summary>
        /// When IsSbire is true, FinalBoss must be assigned, since Update reads its health every
        /// frame.
        /// </summary>
        internal bool IsSbire;
        internal EnnemySystem FinalBoss;

        private void Awake()
        {
            _aipath = GetComponent<AIPath>();
            _ennemySystem = GetComponent<EnnemySystem>();
            _animator = GetComponent<Animator>();
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _patrolScript = GetComponent<PatrolScript>();
            _iaSpeed = _aipath.maxSpeed;
            _patrolScript.enabled = false;
        }

        // Update is called once per frame
        private void Update()
        {
            if (IsSbire && FinalBoss.WhatIsCurrentHealth() <= 0)
            {
                Destroy(gameObject, 2f);
            }
            if(_ennemySystem.GlobalVariables == null || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null || _ennemySystem.WhatIsCurrentHealth() <= 0) return; //toutes ces conditions sont pour ne pas que le compi sois buguer si le personnage n'est pas dans la scene 
            // Distance on the XY plane only; the Vector2 casts drop z.
            _distanceToPlayer = Vector3.Distance((Vector2)transform.position, (Vector2)_ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position);
            if (_distanceToPlayer > 100f) return;
            if (!_ennemySystem.PlayerInSight())
            {
                // Out of sight: for the first 10 s only the timer runs down; once patrol is on,
                // this branch keeps returning with the timer below zero.
                if(_patrolScript.enabled || _trackCooldown > 0)
                {
                    _trackCooldown -= Time.deltaTime;
                    return;
                } 
                // Reached once per loss of sight: shows "?" and starts patrol, which then blocks
                // this branch until the player is seen again.
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "?", new Color32(241, 230, 255, 255), 16);
                _animator.SetFloat(Speed, 10f);
                _patrolScript.enabled = true;
                return;
            }
            _trackCooldown = 10;
            if(_patrolScript.enabled)
            {
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "!", new Color32(241, 230, 255, 255), 16);
            }
            
            
            _patrolScript.enabled = false;
            _aiDestinationSetter.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;
            // Ice stone: a third of base speed and 0.3 animator speed; the attack timer below also
            // scales with animator speed, so a 3 s wait takes 10 s.
            if (_ennemySystem.GlobalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                _aipath.maxSpeed = _iaSpeed / 3f;
                _animator.speed = 0.3f;
            }
            else
            {
                _aipath.maxSpeed = _iaSpeed;
                _animator.speed = 1f;
            }
                
                
            
            // Pathing stops while a Hit- or Attack-tagged animation state plays, or once the enemy
            // is dead.
            _aipath.canMove = !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") &&
                              !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Attack") && !_ennemySystem.IsDead;

            
            _animator.SetFloat(Speed, Mathf.Abs(_aipath.velocity.x));
            
            if (_timeBetweenAttack <= 0)
            {
                _animator.SetTrigger(IsAttacking);
                Instantiate(bulletSprite, bulletTransform.position, Quaternion.identity);
                // Float Random.Range is inclusive, so with startTimeBetweenAttack 3 the next wait
                // lies between 2 and 4 s.
                _timeBetweenAttack = UnityEngine.Random.Range(startTimeBetweenAttack - 1, startTimeBetweenAttack + 1);
            }
            else
            {
                // Facing only updates on frames that do not fire; a horizontal speed within 0.01
                // of zero keeps the current facing.
                if (_aipath.velocity.x >= 0.01f)
                {
                    transform.eulerAngles = new Vector3(0, 0, 0);
                }
                else if (_aipath.velocity.x <= -0.01f)
                {
                    transform.eulerAngles = new Vector3(0, -180, 0);
                }
                _timeBetweenAttack -= Time.deltaTime * _animator.speed;
            }
        }
    }
}
