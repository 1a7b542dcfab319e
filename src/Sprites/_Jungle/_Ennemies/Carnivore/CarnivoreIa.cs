/*
 * Drives a melee enemy that turns to face the player and, when the player is within 15 units, runs
 * a timed attack. Update counts down the cooldown and starts the Attack coroutine, which opens a
 * short hit window during which a player closer than 6 units is poisoned once. _isAttackOn spans
 * the whole coroutine and blocks a second start, while _isAttacking marks only the hit window.
 */
using System.Collections;
using Sprites.Ennemies;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Sprites._Jungle._Ennemies.Carnivore
{
    public class CarnivoreIa : MonoBehaviour
    {
        private static readonly int Attack1 = Animator.StringToHash("Attack");

        private float _cooldown = 4f;
        
        private float _distanceToPlayer;
        private bool _isAttacking;

        private EnnemySystem _ennemySystem;
        private bool _isAttackOn;

        private void Awake()
        {
            _ennemySystem = GetComponent<EnnemySystem>();
        }

        private void Update()
        {
            if (_ennemySystem.GlobalVariables == null || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null)
            {
                return;
            }

            var transform1 = transform;
            var localScale = transform1.localScale;
            var transform2 = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;
            // The sprite faces by the sign of its x scale: a player to the right gives a negative
            // scale, one to the left a positive one, and y and z are kept.
            localScale = transform2.position.x - transform1.position.x > 0 ? 
                new Vector3(-2.743073f, localScale.y, localScale.z) : 
                new Vector3(2.74307f, localScale.y, localScale.z);

            transform1.localScale = localScale;
            _distanceToPlayer = Vector3.Distance((Vector2) transform1.position, (Vector2) transform2.position);
            // Only distances below 15 get past this check, so the cooldown never ticks while the
            // player is farther away.
            if (_distanceToPlayer >= 20f || !(_distanceToPlayer < 15f))
                {
                    return;
                }

                // If the player is too close it gets poisoned
                if (_distanceToPlayer < 6f && _isAttacking)
                {
                    // Clearing the window here limits the poison to one application per attack.
                    _isAttacking = false;
                    Instantiate(_ennemySystem.bloodEffect, transform.position, quaternion.identity);
                    _ennemySystem.GlobalVariables.GetPlayerSystem().AddPoison(10f, 6, _ennemySystem.bloodEffect);
                }
                if (_cooldown <= 0 && !_isAttacking && !_isAttackOn)
                {
                    StartCoroutine(Attack());
                }
                else
                {
                    if (!_isAttacking)
                    {
                        _cooldown -= Time.deltaTime;
                    }
                }
        }

        /// <summary>
        /// Coroutine of the Carnivore Attack
        /// </summary>
        /// <returns>NULL</returns>
        private IEnumerator Attack()
        {
            _isAttackOn = true;
            GetComponent<Animator>().SetTrigger(Attack1);
            yield return new WaitForSeconds(0.1f);
            _isAttacking = true;
            yield return null;
            yield return new WaitForSeconds(0.3f);
            _isAttacking = false;
            // Integer arguments pick the int overload, which excludes the maximum, so the next
            // cooldown is 3, 4 or 5 seconds.
            _cooldown = Random.Range(3, 6);
            _isAttackOn = false;
        }
    }
}
