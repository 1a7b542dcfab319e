/*
 * Drives a ground enemy that chases the player with A* pathing once activated, and from time to
 * time fires a projectile or does a leaping slam. Each frame Update points the path target at the
 * player, applies the ice slowdown and turns the sprite to match its velocity. It stays asleep
 * beyond 40 units or until StartBoss has run. The projectile timer counts down only while awake
 * and not attacking, and at zero one of two coroutines is picked at random. Both coroutines set
 * _isAttacking, which makes Update skip facing and timing, and both re-roll the timer when they
 * end.
 */
using System.Collections;
using Pathfinding;
using Sprites._Main_character.Scripts;
using UnityEngine;
using UnityEngine.Events;

namespace Sprites.Ennemies.Running_Blade
{
    public class RunningBladeIa : MonoBehaviour
    {
        /// <summary>
        /// Hashed once so the per-frame GetBool and SetBool calls avoid string lookups.
        /// </summary>
        private static readonly int Wake = Animator.StringToHash("Wake");
        private static readonly int Running = Animator.StringToHash("Running");
        private static readonly int Jumping = Animator.StringToHash("Jumping");
        public GameObject projectileObject;


        /// <summary>
        /// Base for both timer re-rolls and the first wait after Awake; with the default 6 the next
        /// wait is 3 to 8 seconds after a projectile and 4 to 8 after a jump.
        /// </summary>
        [Header("Projectile attack")] public float projectileAttackCooldown = 6;

        [Header("Jump attack")]
        public GameObject jumpObject;
        public GameObject jumpObject2;
        public Transform jumpTransform;
        public Transform jumpTransform2;

        [Header("Boss")] public bool isBoss;
        public UnityEvent onBossDie;

        private EnnemySystem _ennemySystem;
        private AIPath _aiPath;
        private Animator _animator;
        private Rigidbody2D _rigidbody2D;
        private AIDestinationSetter _aiDestinationSetter;
        /// <summary>
        /// Speed read from AIPath in Awake, so the ice slowdown can divide it by 3 and restore it
        /// each frame without compounding.
        /// </summary>
        private float _aiSpeed;

        private bool _bossActivated;
        private float _projectileAttackTimer;
        private bool _isAttacking;

        private void Awake()
        {
            _isAttacking = false;
            _projectileAttackTimer = projectileAttackCooldown;
            _bossActivated = false;
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _rigidbody2D = GetComponent<Rigidbody2D>();

            _animator = GetComponent<Animator>();
            _ennemySystem = GetComponent<EnnemySystem>();
            _aiPath = GetComponent<AIPath>();
            _aiSpeed = _aiPath.maxSpeed;
        }

        private void Update()
        {
            // While dead, or while the shared variables or the player object are missing, nothing
            // runs, not even the retarget.
            if (_ennemySystem.IsDead || _ennemySystem.GlobalVariables == null ||
                _ennemySystem.GlobalVariables.GetPlayerGameObject() == null)
                return;

            _aiDestinationSetter.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;

            // The speed change is applied before the attack check, so it also holds while
            // attacking or hit.
            if (_ennemySystem.GlobalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                _aiPath.maxSpeed = _aiSpeed / 3;
                _animator.speed = 0.3f;
            }
            else
            {
                _aiPath.maxSpeed = _aiSpeed;
                _animator.speed = 1;
            }

            // During an attack or an animator state tagged Hit, facing, wake state and the timer
            // are frozen and the coroutine keeps control.
            if (_isAttacking || _animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit")) return;
            var distance = Vector3.Distance((Vector2)transform.position,
                (Vector2)_aiDestinationSetter.target.transform.position);

            // Horizontal speeds between -0.01 and 0.01 keep the current facing, so stopping does
            // not snap the sprite.
            if(_aiPath.velocity.x >= 0.01f)
            {
                transform.eulerAngles = new Vector3(0f, -180f, 0f);
            }
            else if(_aiPath.velocity.x <= -0.01f)
            {
                transform.eulerAngles = new Vector3(0f, 0f, 0f);
            }

            // Out of range or not yet activated, the path follower is disabled and the timer does
            // not tick, so a pending attack waits until it wakes.
            if (distance > 40 || !_bossActivated)
            {
                if (_animator.GetBool(Wake))
                    _animator.SetBool(Wake, false);
                _aiPath.canMove = false;
                _aiPath.enabled = false;
                return;
            }

            if (!_animator.GetBool(Wake))
                _animator.SetBool(Wake, true);

            // Running shows only above 0.4 units per second horizontally; for example 0.3 leaves
            // it idle.
            if (_aiPath.velocity.x < 0.4 && _aiPath.velocity.x > -0.4)
            {
                if (_animator.GetBool(Running))
                    _animator.SetBool(Running, false);
            }
            else if (!_animator.GetBool(Running))
                _animator.SetBool(Running, true);

            _aiPath.enabled = true;
            _aiPath.canMove = true;

            _projectileAttackTimer -= Time.deltaTime;

            // The timer stays at or below zero until an attack starts, so a jump cancelled by the
            // wall check is rolled again on the next frame.
            if (!(_projectileAttackTimer <= 0) || _isAttacking)
                return;

            // Integer Range excludes its upper bound, so this picks 0 or 1 with equal odds.
            switch (Random.Range(0, 2))
            {
                case 0:
                    StartCoroutine(ProjectileAttack());
                    break;

                case 1:
                    var t = transform;
                    // Mathf.Sign returns 1 for zero velocity, so a standing enemy checks to the
                    // right; Foreground within 2 units cancels the jump.
                    var hit = Physics2D.Raycast(t.position,
                        Vector2.right * Mathf.Sign(_aiPath.velocity.x),
                        2, LayerMask.GetMask("Foreground"));

                    if (!hit.collider)
                        StartCoroutine(JumpAttack());
                    break;
            }
        }

        /// <summary>
        /// Public entry that wakes the boss; until it runs, Update keeps pathing disabled.
        /// </summary>
        public void StartBoss()
        {
            StartCoroutine(ActivateBoss());
        }

        /// <summary>
        /// The activation flag is set at once and nothing in this class clears it; movement is held
        /// off for 0.5 s.
        /// </summary>
        private IEnumerator ActivateBoss()
        {
            _bossActivated = true;
            _aiPath.canMove = false;
            yield return new WaitForSeconds(0.5f);
            _aiPath.canMove = true;
        }

        /// <summary>
        /// Stops pathing and the body, waits 0.5 s, spawns the projectile at the enemy's own
        /// position, then holds 0.4 s more before handing control back.
        /// </summary>
        private IEnumerator ProjectileAttack()
        {
            _isAttacking = true;
            _aiPath.enabled = false;
            _rigidbody2D.velocity = Vector2.zero;
            _animator.SetBool(Running, false);
            yield return new WaitForSeconds(0.5f);

            Instantiate(projectileObject, transform.position, Quaternion.identity);
            yield return new WaitForSeconds(0.4f);
            // Float Range with the default 6 gives a wait of 3 to 8 seconds.
            _projectileAttackTimer = Random.Range(projectileAttackCooldown - 3, projectileAttackCooldown + 2);
            _isAttacking = false;
            _aiPath.enabled = true;
            yield return null;
        }

        private IEnumerator JumpAttack()
        {
            // Direction and start height are captured before the jump; dir is 1 at zero velocity,
            // and currentY becomes the landing height.
            var dir = Mathf.Sign(_aiPath.velocity.x);
            var currentY = transform.position.y;
            _isAttacking = true;
            _aiPath.enabled = false;
            _rigidbody2D.velocity = Vector2.zero;
            _animator.SetBool(Running, false);
            _animator.SetBool(Jumping, true);
            _rigidbody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
            // An impulse of 70 sideways and 300 up with only rotation frozen; after 0.3 s gravity
            // rises to 15 for a fast drop.
            _rigidbody2D.AddForce(new Vector2(dir * 70, 300));
            yield return new WaitForSeconds(0.3f);
            _rigidbody2D.gravityScale = 15;
            // Waits one frame at a time until the body is back at or below the start height, then
            // snaps y to exactly currentY so landings do not drift.
            while (transform.position.y > currentY)
                yield return null;
            _rigidbody2D.gravityScale = 1;
            _animator.SetBool(Jumping, false);
            var position = transform.position;
            position = new Vector3(position.x, currentY, position.z);
            transform.position = position;
            // Both landing effects spawn at their own transforms, and then Y is frozen again along
            // with rotation.
            Instantiate(jumpObject, jumpTransform.position, Quaternion.identity);
            Instantiate(jumpObject2, jumpTransform2.position, Quaternion.identity);
            _rigidbody2D.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
            yield return new WaitForSeconds(0.4f);
            _isAttacking = false;
            _aiPath.enabled = true;
            _projectileAttackTimer = Random.Range(projectileAttackCooldown - 2f, projectileAttackCooldown + 2);
            yield return null;
        }


        /// <summary>
        /// Each physics step casts from jumpTransform, 1 unit down for floor and 1.5 units sideways
        /// for Foreground, leftward when velocity.x is 0.01 or more and rightward otherwise. No
        /// floor below or a hit to the side zeroes the body's velocity.
        /// </summary>
        private void FixedUpdate()
        {
            var position = jumpTransform.position;
            var hit = Physics2D.Raycast(position, Vector2.down, 1,
                LayerMask.GetMask("Foreground"));

            var hit2 = Physics2D.Raycast(position,
                Vector2.right * (_aiPath.velocity.x >= 0.01f ? -1 : 1),
                1.5f, LayerMask.GetMask("Foreground"));

            if (!hit.collider || hit2.collider)
                _rigidbody2D.velocity = Vector2.zero;
        }
    }
}
