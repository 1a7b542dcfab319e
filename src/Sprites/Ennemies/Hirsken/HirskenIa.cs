/*
 * Moves a flying enemy between a list of spot transforms. It waits a random 8 to 20 seconds, flies
 * to a randomly chosen spot at least 3 units away when it can, and repeats once it arrives within
 * 0.2 units. Apart from requiring a player object to exist, it ignores the player.
 * ChooseNewPosition and Update share _isIdling and _whereToGo to hand off the target. On death it
 * falls until it touches foreground and then grants 500 XP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Sprites.Ennemies.Hirsken
{
    public class HirskenIa : MonoBehaviour
    {
        private static readonly int Hit = Animator.StringToHash("Hit");
        private static readonly int Fly = Animator.StringToHash("Fly");
        private static readonly int Die = Animator.StringToHash("Die");
        
        /// <summary>
        /// Must hold at least one spot, because ChooseNewPosition indexes it with a random value
        /// below Count.
        /// </summary>
        public List<Transform> spots;
        
        private AIPath _aipath;
        private float _distanceToPlayer;
        private EnnemySystem _ennemySystem;
        private Animator _animator;
        private AIDestinationSetter _aiDestinationSetter;
        private Rigidbody2D _rigidbody2D;
        private Transform _whereToGo;
        /// <summary>
        /// True while ChooseNewPosition runs, which stops Update from starting a second one.
        /// </summary>
        private bool _isIdling;
        private bool _canDie;
        private bool _canChangeView = true;
        private float _iaSpeed;
        private bool _alreadyDead;
        /// <summary>
        /// Spot picks use this System.Random instance. Idle durations use UnityEngine.Random.
        /// </summary>
        private System.Random _random;

        private void Awake()
        {
            _aipath = GetComponent<AIPath>();
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _animator = GetComponent<Animator>();
            _ennemySystem = GetComponent<EnnemySystem>();
            _iaSpeed = _aipath.maxSpeed;
            _canDie = false;
            _isIdling = false;
            _random = new System.Random();
        }

        private void Update()
        {
            if (_ennemySystem.GlobalVariables == null || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null)
            {
                return;
            }

            // Death
            if (_ennemySystem.WhatIsCurrentHealth() <= 0 && !_alreadyDead)
            {
                StartCoroutine(HirskenDie());
                _alreadyDead = true;
            }

            // Rightward motion gets the -180 degree y rotation and leftward motion the identity
            // rotation. Facing flips at most once per second.
            if (_canChangeView)
            {
                if (_aipath.velocity.x >= 0.01f)
                {
                    transform.eulerAngles = new Vector3(0f, -180f, 0f);
                }
                else if (_aipath.velocity.x <= -0.01f)
                {
                    transform.eulerAngles = new Vector3(0f, 0f, 0f);
                }

                StartCoroutine(ChangeViewCooldown());
            }

            _aipath.enabled = true;
            if (!_isIdling)
            {
                // A new choice starts when no target exists yet, as on the first frame, or when
                // the Hirsken is within 0.2 units of the current one.
                if ((_whereToGo == null) || Vector3.Distance((Vector2)transform.position, (Vector2)_whereToGo.position) < 0.2f)
                {
                    StartCoroutine(ChooseNewPosition());
                }
            }
            

            if (_whereToGo != null)
            {
                _aiDestinationSetter.target = _whereToGo;
            }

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

            // While idling, ChooseNewPosition resumes after Update each frame and sets canMove
            // back to false, so the pause holds.
            if (!_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_ennemySystem.IsDead)
            {
                _aipath.canMove = true;
            }
        }

        private IEnumerator HirskenDie()
        {
            _animator.SetTrigger(Die);
            
            // Each frame of the fall, search and movement stay off and the body drops at 10 units
            // per second.
            while (!_canDie)
            {
                _aipath.canSearch = false;
                _aipath.canMove = false;
                _rigidbody2D.velocity = 10f * Vector2.down;
                yield return null;
            }

            if (!_canDie)
            {
                yield break;
            }
            
            // Runs once, when the corpse reaches foreground.
            _ennemySystem.GlobalVariables.GetXpSystem().NewXpMessage(500, "Hirsken rewarded you");
            _rigidbody2D.velocity = Vector2.zero;
        }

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

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Foreground") && _ennemySystem.WhatIsCurrentHealth() <= 0)
            {
                _canDie = true;
            }
        }

        private IEnumerator ChooseNewPosition()
        {
            _isIdling = true;
            _animator.SetBool(Fly, false);
            
            // Idle length in seconds, sampled between 8 and 20.
            var timer = UnityEngine.Random.Range(8f, 20f);

            while (timer > 0f)
            {
                timer -= Time.deltaTime;
                _aipath.canMove = false;
                yield return null;
            }
            
            _animator.SetBool(Fly, true);
            _whereToGo = spots[_random.Next(0, spots.Count)];
            
            // Anti-stuck
            var attempts = 0;
            // Rerolls while the pick lies within 3 units, capped at four times the spot count.
            // With 3 spots that means at most 12 rerolls. If every spot is close, the last pick
            // stands.
            while (Vector3.Distance((Vector2)transform.position, (Vector2)_whereToGo.position) < 3f && attempts++ < spots.Count * 4)
            {
                _whereToGo = spots[_random.Next(0, spots.Count)];
            }
            
            _isIdling = false;
            _aipath.canMove = true;
        }
    }
}
