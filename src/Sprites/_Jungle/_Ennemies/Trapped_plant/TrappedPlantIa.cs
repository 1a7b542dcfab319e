/*
 * Runs a stationary trap that, while the player is within 15 units, opens on a random cooldown.
 * For 2 seconds it turns its main collider into a trigger that deals 200 health damage on entry.
 * Distances and damage go through the StoneSystem found in the scene, whose object also carries
 * PlayerSystem.
 */
using UnityEngine;
using Sprites._Main_character.Scripts;

namespace Sprites._Jungle._Ennemies.Trapped_plant
{
    public class TrappedPlantIa : MonoBehaviour
    {
        private static readonly int Open = Animator.StringToHash("Open");
        private static readonly int Close = Animator.StringToHash("Close");

        public BoxCollider2D mainCollider;
        
        private Animator _animator;

        private const float AttackCooldown = 4f;

        private float _currentCooldown;
        
        private bool _isAttacking;
        private float _distanceToPlayer;

        private StoneSystem _stoneSystem;

        private void Awake()
        {
            _animator = GetComponent<Animator>();

            _stoneSystem = FindObjectOfType<StoneSystem>();
            
            // This is the float range, so the first attack waits between 2 and 6 seconds.
            _currentCooldown = Random.Range(AttackCooldown - 2, AttackCooldown + 2);
        }

        private void Update()
        {
            _animator.speed = _stoneSystem.GetCurrentStone() == "icestone" ? 0.3f : 1f;
            _distanceToPlayer = _distanceToPlayer = Vector3.Distance((Vector2) transform.position, (Vector2) _stoneSystem.transform.position);
            // _isAttacking is set only 0.3 s into Attack, but the cooldown has already been reset
            // by then, so no second attack starts.
            if (_distanceToPlayer > 15f || _isAttacking)
            {
                return;
            }

            if (_currentCooldown > 0)
            {
                // Ice slows the animator to 0.3 and the cooldown ticks at the same rate, so a 4 s
                // wait takes about 13.3 s.
                _currentCooldown -= Time.deltaTime * _animator.speed;
                return;
            }

            _currentCooldown = Random.Range(AttackCooldown - 2, AttackCooldown + 2);
            StartCoroutine(Attack());
        }
        
        private System.Collections.IEnumerator Attack()
        {
            _animator.SetTrigger(Open);
            yield return new WaitForSeconds(0.3f);
            _isAttacking = true;
            // Outside this 2 s window the collider is solid rather than a trigger.
            mainCollider.isTrigger = true;
            yield return new WaitForSeconds(2f);
            _isAttacking = false;
            mainCollider.isTrigger = false;
            _animator.SetTrigger(Close);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!other.CompareTag("Player") || !_isAttacking)
            {
                return;
            }

            _stoneSystem.GetComponent<PlayerSystem>().TakeHealthDamage(200);
        }
    }
}
