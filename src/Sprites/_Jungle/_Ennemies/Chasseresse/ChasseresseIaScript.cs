/*
 * Runs a ground enemy that patrols until the player comes within 25 units, then chases the player
 * with A* pathfinding and, on a randomized cooldown, launches either a backflip or a rush attack.
 * Update chooses between idling, patrolling and chasing, ChooseAttack checks the way is clear and
 * starts an attack coroutine, and the trigger callbacks deal damage or cancel the attack.
 * IsAttacking and _currentAttackName are shared between them, and the name acts as a one-hit
 * token. FixedUpdate separately halts pathfinding at ledges and walls and turns the enemy round
 * after a pause.
 */
using System;
using System.Collections;
using Pathfinding;
using Sprites.Ennemies;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Sprites._Jungle._Ennemies.Chasseresse
{
    public class ChasseresseIaScript : MonoBehaviour
    {
        private static readonly int Speed = Animator.StringToHash("Speed");
        private static readonly int Backflip = Animator.StringToHash("Backflip");
        private static readonly int Rush = Animator.StringToHash("Rush");
        private static readonly int Jump = Animator.StringToHash("Jump");

        public float attackCooldown = 8f;
        private float _trackCooldown = 7f;
        
        private AIPath _aiPath;
        private AIDestinationSetter _aiDestinationSetter;
        private EnnemySystem _ennemySystem;
        private Animator _animator;
        private Rigidbody2D _rigidbody2D;
        private PatrolScript _patrolScript;
        private float _aiSpeed;

        internal bool IsAttacking;

        private float _currentCooldown;

        private string _currentAttackName;

        private bool _isWaitingForGroundCheck;

        private void Awake()
        {
            _rigidbody2D = GetComponent<Rigidbody2D>();
            
            _animator = GetComponent<Animator>();
            _ennemySystem = GetComponent<EnnemySystem>();
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _aiPath = GetComponent<AIPath>();
            _patrolScript = GetComponent<PatrolScript>();
            _patrolScript.enabled = false;
            // The base speed is kept so the ice stone slowdown below can divide it and later
            // restore it exactly.
            _aiSpeed = _aiPath.maxSpeed;
            IsAttacking = false;
            _currentCooldown = attackCooldown;
        }

        private void Update()
        {
            if (_ennemySystem.IsDead || _ennemySystem.GlobalVariables == null || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null)
            {
                return;
            }

            var distanceToPlayer = Vector3.Distance((Vector2) transform.position, (Vector2) _ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position);

            if (distanceToPlayer > 100f)
            {
                return;
            }
            
            // Between 25 and 100 units the grace period runs down, and it also keeps running down
            // while already patrolling. Once it is spent, the enemy drops the chase, shows "?" and
            // hands control to PatrolScript.
            if (distanceToPlayer > 25f)
            {
                if (_patrolScript.enabled || _trackCooldown > 0f)
                {
                    _trackCooldown -= Time.deltaTime;
                    return;
                }
                _animator.SetFloat(Speed, 10f);
                _aiPath.enabled = false;
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "?", new Color32(241, 230, 255, 255), 16, false);
                _patrolScript.enabled = true;
                
                return;
            }

            if (_ennemySystem.GlobalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                // With the ice stone active, movement slows to a third of its speed and animation
                // to 0.3.
                _aiPath.maxSpeed = _aiSpeed / 3;
                _animator.speed = 0.3f;
            }
            else
            {
                _aiPath.maxSpeed = _aiSpeed;
                _animator.speed = 1;
            }
            
            // Seeing the player resets the tracking grace period to 7 seconds.
            _trackCooldown = 7f;
            if (_patrolScript.enabled)
            {
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "!", new Color32(241, 230, 255, 255), 16, false);
            }
            
            _aiPath.enabled = true;
            _patrolScript.enabled = false;
            
            _aiDestinationSetter.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;
            
            // The 0.01 dead zone keeps the facing unchanged while the enemy is nearly still; a y
            // rotation of -180 mirrors it to face left.
            if (_aiPath.velocity.x >= 0.01f)
            {
                transform.eulerAngles = new Vector3(0f, 0f, 0f);
            }
            else if (_aiPath.velocity.x <= -0.01f)
            {
                transform.eulerAngles = new Vector3(0f, -180f, 0f);
            }
            _animator.SetFloat(Speed, Mathf.Abs(_aiPath.velocity.x));

            // The attack cooldown does not tick during an attack or while a Hit-tagged animation
            // plays.
            if (IsAttacking || _animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit"))
            {
                return;
            }

            _aiPath.canMove = true;

            _currentCooldown -= Time.deltaTime;
            if (!(_currentCooldown < 0f))
            {
                return;
            }

            // The float overload is inclusive, so with the default attackCooldown of 8 the next
            // wait lies between 6 and 10 seconds. It is reset before ChooseAttack runs, so an
            // attack blocked by a wall still costs a full cooldown.
            _currentCooldown = Random.Range(attackCooldown - 2f, attackCooldown + 2f);

            ChooseAttack();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Touching anything other than the player during an attack cancels it and stops every
            // running coroutine, including the attack itself and a pending ground check turn.
            if (other.CompareTag("Player") || !IsAttacking)
            {
                return;
            }
            
            IsAttacking = false;
            _aiPath.canMove = false;
            _currentAttackName = "";
            StopAllCoroutines();
            _isWaitingForGroundCheck = false;
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (!other.CompareTag("Player") || !IsAttacking)
            {
                return;
            }

            // Each attack damages at most once: the name is cleared on the first hit, so staying
            // inside the trigger does nothing more.
            switch (_currentAttackName)
            {
                case "backflip":
                    _ennemySystem.GlobalVariables.GetPlayerSystem().TakeDamage(23);
                    _currentAttackName = "";
                    break;
                case "rush":
                    _ennemySystem.GlobalVariables.GetPlayerSystem().TakeDamage(17);
                    _currentAttackName = "";
                    if (!other.CompareTag("Player"))
                    {
                        return;
                    }
                    // A rush ends as soon as it hits, stopping RushAttack and any pending
                    // ground-check turn.
                    IsAttacking = false;
                    _aiPath.canMove = true;
                    StopAllCoroutines();
                    _isWaitingForGroundCheck = false;
                    break;
            }
        }

        private void ChooseAttack()
        {
            if (IsAttacking)
            {
                return;
            }
            // The integer overload excludes the maximum, so this gives 0 (backflip) or 1 (rush)
            // with equal odds.
            switch (Random.Range(0, 2))
            {
                case 0:
                {
                    // We check if there is no walls behind it, if there is, it doesn't attack
                    var transform1 = transform;
                    // transform.right is already mirrored by the facing rotation, and the sign is
                    // then flipped against the velocity. Moving right with facing 0, right is
                    // (1,0) and times -3 gives (-3,0), so the 3-unit Foreground ray points
                    // opposite to the direction of travel.
                    var hit = Physics2D.Raycast(transform1.position, transform1.right * (((_aiPath.velocity.x > 0f ? -1: 1)) * 3), 3, LayerMask.GetMask("Foreground"));
                    if (hit.collider)
                    {
                        return;
                    }
                    IsAttacking = true;
                    StartCoroutine(BackFlipAttack());
                    break;
                }
                case 1:
                {
                    // We check if there is no walls in front of it, if there is, it doesn't attack
                    var transform1 = transform;
                    var position = transform1.position;
                    // This uses the same ray construction as the backflip check, but cast one unit
                    // lower and 5 units long.
                    var hit = Physics2D.Raycast(new Vector2(position.x, position.y - 1), transform1.right * (((_aiPath.velocity.x > 0f ? -1 : 1)) * 5), 5, LayerMask.GetMask("Foreground"));
                    if (hit.collider)
                    {
                        return;
                    }
                    IsAttacking = true;
                    StartCoroutine(RushAttack());
                    break;
                }
            }
        }

        /// <summary>
        /// Coroutine of the BackFlipAttack
        /// </summary>
        /// <returns>NULL</returns>
        private IEnumerator BackFlipAttack()
        {
            // Mathf.Sign returns 1 for zero, so a stationary enemy leaps toward positive x. The
            // start height is kept so the landing can be detected and corrected.
            var direction = Mathf.Sign(_aiPath.velocity.x);
            var currentY = transform.position.y;
            
            _aiPath.enabled = false;
            _rigidbody2D.velocity = Vector2.zero;
            _animator.SetTrigger(Jump);
            // Setting the constraints to rotation only releases the Y freeze so the jump can lift
            // the body; the landing puts the Y freeze back.
            _rigidbody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
            // The force uses the default force mode: 50 sideways in the travel direction and 500
            // upward.
            _rigidbody2D.AddForce(new Vector2(direction * 50, 500f));
            yield return new WaitForSeconds(0.2f);
            // We wait randomly to make the player a little bit scared
            var timer = Random.Range(0.4f, 1.2f);
            while (timer > 0f)
            {
                // The AIPath is disabled again every frame because FixedUpdate re-enables it
                // whenever ground is found under the checker.
                _aiPath.enabled = false;
                timer -= Time.deltaTime;
                yield return null;
            }
            _animator.SetTrigger(Backflip);
            _currentAttackName = "backflip";
            // The hit window lasts 0.5 s of the remaining airborne time. After that the name is
            // cleared, so a late contact deals no damage.
            timer = 0.5f;
            // During the attack BackFlip it can hit the player
            while (transform.position.y > currentY)
            {
                timer -= Time.deltaTime;
                if (timer <= 0f)
                {
                    _currentAttackName = "";
                }
                _aiPath.enabled = false;
                yield return null;
            }

            _animator.SetTrigger(Jump);
            
            // we set the y-axis back to the same one as the ground
            var transform1 = transform;
            var position = transform1.position;
            // Snapping to the recorded height removes any overshoot below the starting line before
            // Y is frozen again.
            transform1.position = new Vector3(position.x, currentY, position.z);
            _rigidbody2D.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
            yield return new WaitForSeconds(0.4f);
            _aiPath.enabled = true;
            _aiPath.canMove = true;
            IsAttacking = false;
        }

        /// <summary>
        /// Coroutine of the RushAttack
        /// </summary>
        /// <returns>NULL</returns>
        private IEnumerator RushAttack()
        {
            // Setting canMove to false stops the pathfinder from moving the body, so only the
            // impulses below push it.
            _aiPath.canMove = false;
            _animator.SetTrigger(Rush);
            _currentAttackName = "rush";
            var timer = 0.7f;
            while (timer > 0f)
            {
                // One impulse is applied per frame, so the total push depends on frame rate: at 60
                // fps there are about 42 impulses of 0.4, roughly 16.8 in all. A velocity of zero
                // pushes toward negative x.
                _rigidbody2D.AddForce(new Vector2(((_aiPath.velocity.x > 0f ? 1: -1))*0.4f, 0f),ForceMode2D.Impulse);
                timer -= Time.deltaTime;
                yield return null;
            }
            // During the attack it can hit the player
            IsAttacking = false;
            _aiPath.canMove = true;
        }
        
        private void FixedUpdate()
        {
            // This runs every physics step with no distance or death check. It uses PatrolScript's
            // ground checker as the origin for a 1-unit ray down and a 1.5-unit ray sideways, cast
            // right when IsMovingRight is false and left when it is true.
            var position = _patrolScript.groundCheckerPosition.position;
            var ground = Physics2D.Raycast(position, Vector2.down, 1f, LayerMask.GetMask("Foreground"));
            var wall = Physics2D.Raycast(position, Vector2.right * (!_patrolScript.IsMovingRight ? 1 : -1), 1.5f, LayerMask.GetMask("Foreground"));
            
            if (!ground.collider || wall.collider)
            {
                _aiPath.enabled = false;
                // One WaitForGroundCheck at a time, however many physics steps the check fails.
                if (!_isWaitingForGroundCheck) StartCoroutine(WaitForGroundCheck());
                return;
            }
            _aiPath.enabled = true;
        }

        private IEnumerator WaitForGroundCheck()
        {
            _isWaitingForGroundCheck = true;
            yield return new WaitForSeconds(2f);
            // A stored y of -180 reads back as 180, so this tests for 180 and swaps between the
            // two facings.
            transform.eulerAngles = math.abs(transform.eulerAngles.y - 180) < 0.1f ? new Vector3(0f, 0f, 0f) : new Vector3(0f, -180f, 0f);
            _isWaitingForGroundCheck = false;
        }
    }
}
