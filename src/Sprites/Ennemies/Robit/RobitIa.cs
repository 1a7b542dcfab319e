/*
 * Runs a ground enemy. Within 75 units and with the player in sight, it chases via A*, turns
 * toward its horizontal motion, and shoots at randomized intervals. After 10 seconds out of sight,
 * PatrolScript takes over with a "?" popup, and spotting the player again shows a "!".
 * AttackCoolDown and Update share _isAttacking: during the half-second windup, path following,
 * facing and the countdown all stop. The ice stone slows speed, animation and the attack
 * countdown.
 */
using System.Collections;
using UnityEngine;
using Pathfinding;

namespace Sprites.Ennemies.Robit
{
    public class RobitIa : MonoBehaviour
    {
        private static readonly int Attack = Animator.StringToHash("Attack");
        /// <summary>
        /// Drives the walk animation. It is fed the absolute horizontal velocity while chasing, or
        /// a fixed 10 while patrolling.
        /// </summary>
        private static readonly int Speed = Animator.StringToHash("Speed");

        public float startTimeBetweenAttack = 1f;
        public GameObject bulletSprite;
        public Transform bulletTransform;

        private AIPath _aipath;
        private PatrolScript _patrolScript;
        private AIDestinationSetter _aiDestinationSetter;
        private Animator _animator;
        private EnnemySystem _ennemySystem;
        private Rigidbody2D _rigidbody2D;
        private BoxCollider2D _boxCollider2D;


        private float _timeBetweenAttack;
        private float _distanceToPlayer;
        private float _iaSpeed;
        private float _trackCooldown = 10f;
        private bool _isAttacking;
        /// <summary>
        /// Opposite sign of the x scale. It is used only for the start velocity in Awake.
        /// </summary>
        private float _direction;

        private void Awake()
        {
            _boxCollider2D = GetComponent<BoxCollider2D>();
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _aipath = GetComponent<AIPath>();
            _direction = -Mathf.Sign(transform.localScale.x);
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _rigidbody2D.velocity = new Vector2(_direction * Time.deltaTime * 30f, 0f);
            _ennemySystem = GetComponent<EnnemySystem>();
            _animator = GetComponent<Animator>();
            _patrolScript = GetComponent<PatrolScript>();
            _iaSpeed = _aipath.maxSpeed;
            // Patrol starts off and is enabled only after sight has been lost for 10 seconds.
            _patrolScript.enabled = false;
        }

        private void Update()
        {
            if (_ennemySystem.GlobalVariables == null || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null || _ennemySystem.WhatIsCurrentHealth() <= 0)
            {
                return;
            }

            _distanceToPlayer = Vector3.Distance((Vector2)transform.position, (Vector2)_ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position);

            // Beyond 75 units nothing is updated, and the current motion settings stay as they
            // were.
            if (_distanceToPlayer > 75f)
            {
                return;
            }

            if (!_ennemySystem.PlayerInSight())
            {
                // Alert
                if (_patrolScript.enabled || _trackCooldown > 0f)
                {
                    _trackCooldown -= Time.deltaTime;
                    return;
                }

                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "?", new Color32(241, 230, 255, 255), 16, false);
                _animator.SetFloat(Speed, 10f);
                _patrolScript.enabled = true;

                return;
            }

            // In sight, the cooldown resets. A patrol still on here means the player was just
            // spotted again, so the "!" shows once.
            _trackCooldown = 10f;
            if (_patrolScript.enabled)
            {
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "!", new Color32(241, 230, 255, 255), 16, false);
            }

            _patrolScript.enabled = false;
            // Chases the player's own transform, unlike the harpie's offset target.
            _aiDestinationSetter.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;
            _animator.SetFloat(Speed, Mathf.Abs(_aipath.velocity.x));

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

            // Within 5 units the collider becomes a trigger, so the robot passes through the
            // player.
            _boxCollider2D.isTrigger = _distanceToPlayer < 5f;
            // Movement stops during a "Hit"-tagged state, after death, or mid-attack. AIPath is
            // fully disabled only while attacking.
            _aipath.canMove = !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_ennemySystem.IsDead && !_isAttacking;
            _aipath.enabled = !_isAttacking;

            if (_isAttacking)
            {
                return;
            }

            // Facing follows velocity every frame with no cooldown. Speeds between -0.01 and 0.01
            // keep the last facing.
            if (_aipath.velocity.x >= 0.01f)
            {
                transform.eulerAngles = new Vector3(0f, 0f, 0f);
            }
            else if (_aipath.velocity.x <= -0.01f)
            {
                transform.eulerAngles = new Vector3(0f, -180f, 0f);
            }
            
            // Attack
            _aipath.canSearch = true;
            
            // At zero the shot starts. Otherwise the countdown drops by scaled frame time.
            if (_timeBetweenAttack <= 0f && !_isAttacking && _ennemySystem.WhatIsCurrentHealth() > 0)
            {
                StartCoroutine(AttackCoolDown());
            }
            else
            {
                _timeBetweenAttack -= Time.deltaTime * _animator.speed;
            }
        }

        private IEnumerator AttackCoolDown()
        {
            _rigidbody2D.velocity = Vector2.zero;
            _isAttacking = true;
            // Random interval within ±1 s of the base, so a base of 1 gives 0 to 2 s. Update
            // returns early while _isAttacking is set, so the countdown only begins after the 0.5
            // s windup.
            _timeBetweenAttack = Random.Range(startTimeBetweenAttack - 1f, startTimeBetweenAttack + 1f);
            _animator.SetTrigger(Attack);
            // Zero speed, zero acceleration and zero velocity keep the robot still during the
            // windup.
            _aipath.maxSpeed = 0f;
            _aipath.maxAcceleration = 0f;
            _aipath.canMove = false;
            _aipath.canSearch = false;

            yield return new WaitForSeconds(0.5f);

            Instantiate(bulletSprite, bulletTransform.position, Quaternion.identity);
            // maxSpeed is reassigned from _iaSpeed (divided by 3 under ice) on the next Update
            // frame that reaches the ice check. The 6 holds only until then, while maxAcceleration
            // keeps the 8.
            _aipath.maxAcceleration = 8f;
            _aipath.maxSpeed = 6f;
            _aipath.canSearch = true;
            _aipath.canMove = true;
            _isAttacking = false;
        }
    }
}
