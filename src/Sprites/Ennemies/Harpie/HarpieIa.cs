/*
 * Drives a flying enemy with A* pathfinding. Each frame it measures its distance to the player.
 * When the player is out of sight, it hands movement to AirPatrolScript. Otherwise it steers
 * toward a point 5 units above the player and shoots when close. When EnnemySystem reports zero
 * health, the HarpieDie coroutine pushes the body downward until OnTriggerEnter2D sets _canDie on
 * foreground contact. The ice stone slows movement, animation and the attack timer together, and
 * FixedUpdate keeps the harpie lifted off the ground.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Sprites.Ennemies.Harpie
{
    public class HarpieIa : MonoBehaviour
    {
        /// <summary>
        /// Animator parameter names are hashed once, so SetBool and SetTrigger avoid a string
        /// lookup on every call.
        /// </summary>
        private static readonly int Attack = Animator.StringToHash("Attack");
        private static readonly int Die = Animator.StringToHash("Die");
        
        /// <summary>
        /// Seconds between shots. The countdown is scaled by animator speed, so under ice (speed
        /// 0.3) a 1 s interval takes about 3.3 s of real time.
        /// </summary>
        public float startTimeBetweenAttack = 1f;
        public GameObject bulletSprite;
        public Transform bulletPosition;
        
        private AIPath _aipath;
        private float _distanceToPlayer;
        /// <summary>
        /// Seconds the player may stay unseen before patrol resumes. It counts down only while the
        /// player is out of sight and resets to 10 on every frame with the player in sight.
        /// </summary>
        private float _trackCooldown = 10f;
        private float _timeBetweenAttack;
        private EnnemySystem _ennemySystem;
        private Animator _animator;
        private AIDestinationSetter _aiDestinationSetter;
        private Rigidbody2D _rigidbody2D;
        private CircleCollider2D _circleCollider2D;
        private AirPatrolScript _airPatrolScript;
        /// <summary>
        /// Empty GameObject used as the pathfinding target. It is destroyed beyond 50 units or at
        /// death, and recreated on the next frame that needs it.
        /// </summary>
        private GameObject _whereToGo;
        /// <summary>
        /// Set by OnTriggerEnter2D once the dead body touches foreground. It ends the fall loop in
        /// HarpieDie and stops the lift in FixedUpdate.
        /// </summary>
        private bool _canDie;
        private bool _canChangeView = true;
        private float _iaSpeed;
        private bool _alreadyDead;

        private void Awake()
        {
            _aipath = GetComponent<AIPath>();
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _circleCollider2D = GetComponent<CircleCollider2D>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _animator = GetComponent<Animator>();
            _ennemySystem = GetComponent<EnnemySystem>();
            _airPatrolScript = GetComponent<AirPatrolScript>();
            // Keeps the inspector speed, so the ice slowdown can be undone later.
            _iaSpeed = _aipath.maxSpeed;
            _canDie = false;
        }

        private void Update()
        {
            if (_ennemySystem.GlobalVariables == null || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null)
            {
                return;
            }
            
            // The casts to Vector2 drop z, so depth never affects the range checks below.
            _distanceToPlayer = Vector3.Distance((Vector2)transform.position, (Vector2)_ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position);
            
            // Death
            if (_ennemySystem.WhatIsCurrentHealth() <= 0 && !_alreadyDead)
            {
                // _alreadyDead makes the coroutine start once, even though health stays at zero on
                // every later frame.
                StartCoroutine(HarpieDie());
                _alreadyDead = true;
            }

            // The falling corpse neither chases, turns nor attacks.
            if (_alreadyDead)
            {
                return;
            }

            // IA Movements
            if (_distanceToPlayer > 50f)
            {
                // Beyond 50 units the harpie is frozen in place: patrol off, velocity zeroed,
                // target removed.
                _airPatrolScript.enabled = false;
                _rigidbody2D.velocity = Vector2.zero;
                if (_whereToGo != null)
                {
                    Destroy(_whereToGo, 0f);
                }
                return;
            }

            if (_whereToGo == null)
            {
                _whereToGo = new GameObject();
            }

            if (!_ennemySystem.PlayerInSight())
            {
                // Alert
                if (_airPatrolScript.enabled || _trackCooldown > 0f)
                {
                    _trackCooldown -= Time.deltaTime;
                    return;
                }

                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "?", new Color32(241, 230, 255, 255), 16, false);
                _airPatrolScript.enabled = true;
                return;
            }

            _trackCooldown = 10f;
            if (_airPatrolScript.enabled)
            {
                // Patrol still being on means the player was just spotted again. Patrol is
                // switched off below, so the "!" shows only once.
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "!", new Color32(241, 230, 255, 255), 16, false);
            }
            
            // Animation
            if (_canChangeView)
            {
                if (_aipath.velocity.x >= 0.01f)
                {
                    transform.eulerAngles = new Vector3(0f, 0f, 0f);
                }
                else if (_aipath.velocity.x <= -0.01f)
                {
                    transform.eulerAngles = new Vector3(0f, -180f, 0f);
                }

                StartCoroutine(ChangeViewCooldown());
            }

            _aipath.enabled = true;
            _airPatrolScript.enabled = false;
            // Hovers 5 units above the player, with z forced to 0.
            _whereToGo.transform.position = new Vector3(_ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position.x,
                _ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position.y + 5f, 0f);
            _aiDestinationSetter.target = _whereToGo.transform;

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

            // canMove is only switched on here. During a "Hit"-tagged state it is left as it is.
            if (!_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_ennemySystem.IsDead)
            {
                _aipath.canMove = true;
            }
            
            // Within 8 units the collider becomes a trigger, so the harpie overlaps the player
            // instead of pushing it.
            _circleCollider2D.isTrigger = _distanceToPlayer < 8f;

            // Attack
            if (_distanceToPlayer > 20f)
            {
                _animator.SetBool(Attack, false);
            }
            else if (_distanceToPlayer <= 8f)
            {
                if (_timeBetweenAttack <= 0)
                {
                    StartCoroutine(AttackCoolDown());
                    _timeBetweenAttack = startTimeBetweenAttack;
                }
                else
                {
                    _timeBetweenAttack -= Time.deltaTime * _animator.speed;
                }
            }
        }

        /// <summary>
        /// Blocks facing changes for one second of frame time, then allows them again.
        /// </summary>
        private IEnumerator ChangeViewCooldown()
        {
            _canChangeView = false;
            var timer = 1f;
            
            while (timer > 0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }

            _canChangeView = true;
        }

        /// <summary>
        /// Holds the Attack pose for 1.5 s, then spawns bulletSprite at bulletPosition with no
        /// rotation and clears the pose.
        /// </summary>
        private IEnumerator AttackCoolDown()
        {
            _animator.SetBool(Attack, true);
            yield return new WaitForSeconds(1.5f);
            
            Instantiate(bulletSprite, bulletPosition.position, Quaternion.identity);
            _animator.SetBool(Attack, false);
            yield return null;
        }

        private IEnumerator HarpieDie()
        {
            _animator.SetTrigger(Die);
            // A trigger body falls until it meets the foreground, however far the player is, and
            // the target it followed is no longer needed.
            _circleCollider2D.isTrigger = true;
            Destroy(_whereToGo, 0f);
            
            // On every frame of the fall, path search and movement stay off and velocity is forced
            // to 10 units per second downward.
            while (!_canDie)
            {
                _aipath.canSearch = false;
                _aipath.canMove = false;
                _rigidbody2D.velocity = 10f * Vector2.down;
                yield return null;
            }

            if (_canDie)
            {
                _rigidbody2D.velocity = Vector2.zero;
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Only a body with zero health counts foreground contact. HarpieDie has already made
            // the collider a trigger, so this fires while it falls.
            if (collision.CompareTag("Foreground") && _ennemySystem.WhatIsCurrentHealth() <= 0)
            {
                _canDie = true;
            }
        }

        /// <summary>
        /// Within 3 units of foreground the harpie drifts up 2 units per second, keeping it off the
        /// ground; this also runs while dying, until the corpse lands.
        /// </summary>
        private void FixedUpdate()
        {
            // Casts 3 units down against the Foreground layer only. Once _canDie is set, the lift
            // stops so the corpse stays down.
            RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 3f, LayerMask.GetMask("Foreground"));
            if (!hit.collider || _canDie) return;

            transform.Translate(Vector2.up * (2f * Time.deltaTime));
        }
    }
}
