/*
 * Controls a flying enemy that hovers five units above the player and fires a projectile on a
 * randomized timer when within 13 units. Update drives everything from the distance: beyond 50
 * units the bird idles, beyond 40 with the player in sight it hands control to AirPatrolScript,
 * and otherwise it steers AIPath toward a helper GameObject kept above the player. On death,
 * BirdDie holds the body falling until the trigger callback sees it touch Foreground.
 */
using System.Collections;
using Pathfinding;
using Sprites.Ennemies;
using UnityEngine;
using Random = System.Random;

namespace Sprites._Jungle._Ennemies.Scale_bird
{
    public class ScaleBirdIa : MonoBehaviour
    {
        private static readonly int Attack = Animator.StringToHash("Attack");
        private static readonly int Die = Animator.StringToHash("Die");

        [Header("Bullet Attack")] public Transform bulletPosition;
        public GameObject bulletSprite;
        
        private AIPath _aipath;
        private AIDestinationSetter _aiDestinationSetter;
        private EnnemySystem _ennemySystem;
        private Animator _animator;
        private Rigidbody2D _rigidbody2D;
        private AirPatrolScript _airPatrolScript;
        /// <summary>
        /// The helper target is created on demand while the player is within 50 units and destroyed
        /// when the player is out of range or the bird is dead; AIDestinationSetter follows it.
        /// </summary>
        private GameObject _whereToGo;
        private float _distanceToPlayer;
        private float _timeBetweenAttack;
        private bool _canDie;
        private float _iaSpeed;
        private bool _canChangeView = true;

        private bool _alreadyDead;
        public float startTimeBetweenAttack = 2.3f;

        void Awake()
        {
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _aipath = GetComponent<AIPath>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _animator = GetComponent<Animator>();
            _ennemySystem = GetComponent<EnnemySystem>();
            _airPatrolScript = GetComponent<AirPatrolScript>();
            _iaSpeed = _aipath.maxSpeed;
            _canDie = false;
            _airPatrolScript.enabled = false;
        }

        void Update()
        {
            if (_ennemySystem.GlobalVariables == null || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null)
            {
                return;
            }
            _distanceToPlayer = Vector3.Distance((Vector2) transform.position, (Vector2) _ennemySystem.GlobalVariables.GetPlayerSystem().transform.position);
            // _alreadyDead ensures the death coroutine starts only once; a dead bird does nothing
            // else, and its helper target goes.
            if (_ennemySystem.WhatIsCurrentHealth() <= 0)
            {
                if (!_alreadyDead) StartCoroutine(BirdDie());
                _alreadyDead = true;
                if (_whereToGo != null)
                {
                    Destroy(_whereToGo, 0f);
                }
                return;
            }
            
            // Beyond 50 units, disabling patrol and zeroing velocity leave the bird hovering in
            // place.
            if (_distanceToPlayer > 50f)
            {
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
            // Between 40 and 50 units without sight of the player, the bird still falls through to
            // the chase.
            if (_distanceToPlayer > 40f && _ennemySystem.PlayerInSight())
            {
                _aipath.enabled = false;
                if (_airPatrolScript.enabled)
                {
                    return;
                }
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "?", new Color32(241, 230, 255, 255), 16, false);
                _airPatrolScript.enabled = true;
                return;
            }

            // Facing updates at most once per 0.4 s through ChangeViewCooldown, with a 0.01 dead
            // zone on velocity.
            if (_canChangeView)
            {
                if (_aipath.velocity.x >= 0.01f)
                {
                    transform.eulerAngles = new Vector3(0f, 0f, 0f);
                }
                else if(_aipath.velocity.x <= -0.01f)
                {
                    transform.eulerAngles = new Vector3(0f, -180f, 0f);
                }
                StartCoroutine(ChangeViewCooldown());
            }

            if (_airPatrolScript.enabled)
            {
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "!", new Color32(241, 230, 255, 255), 16, false);
            }

            _aipath.enabled = true;
            _airPatrolScript.enabled = false;
            // The target sits 5 units above the player at z 0, so the bird homes on a point
            // overhead.
            _whereToGo.transform.position = new Vector3(_ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position.x, _ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position.y + 5f, 0f);
            _aiDestinationSetter.target = _whereToGo.transform;

            if (_ennemySystem.GlobalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                _aipath.maxSpeed = _iaSpeed / 3;
                _animator.speed = 0.3f;
            }
            else
            {
                _aipath.maxSpeed = _iaSpeed;
                _animator.speed = 1;
            }

            // Movement is re-enabled only when the bird is not in a Hit-tagged animation and is
            // not dead.
            if (!_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_ennemySystem.IsDead)
            {
                _aipath.canMove = true;
            }

            if (_distanceToPlayer <= 13f)
            {
                if (_timeBetweenAttack <= 0)
                {
                    StartCoroutine(AttackCoolDown());
                    // With the default startTimeBetweenAttack of 2.3, this gives a float between
                    // 3.8 and 5.3 seconds.
                    _timeBetweenAttack = UnityEngine.Random.Range(1.5f + startTimeBetweenAttack, 3f + startTimeBetweenAttack);
                }
                else
                {
                    // Scaling by animator speed means the ice stone (0.3) stretches the wait by
                    // about 3.3 times.
                    _timeBetweenAttack -= Time.deltaTime * _animator.speed;
                }
            }
        }

        private IEnumerator AttackCoolDown()
        {
            _animator.SetBool(Attack, true);
            yield return new WaitForSeconds(1.5f);
            // The projectile spawns 1.5 s after the attack animation starts, at bulletPosition,
            // with no rotation.
            Instantiate(bulletSprite, bulletPosition.position, Quaternion.identity);
            _animator.SetBool(Attack, false);
            yield return null;
        }

        private IEnumerator BirdDie()
        {
            _animator.SetTrigger(Die);
            // Until the body reaches ground, pathfinding stays off and the fall speed is forced to
            // 10 units per second downward each frame.
            while (!_canDie)
            {
                _aipath.canSearch = false;
                _aipath.canMove = false;
                if (_rigidbody2D != null)
                {
                    _rigidbody2D.velocity = Vector2.down * 10;
                }
                yield return null;
            }

            if (_canDie)
            {
                _rigidbody2D.velocity = Vector2.zero;
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Foreground"))
            {
                // Only a dead bird reacts to ground contact; a living one passing through
                // Foreground is unaffected.
                if (_ennemySystem.WhatIsCurrentHealth() <= 0)
                {
                    _canDie = true;
                }
            }
        }

        private IEnumerator ChangeViewCooldown()
        {
            _canChangeView = false;
            var timer = 0.4f;

            while (timer > 0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }

            _canChangeView = true;
        }
    }
}
