/*
 * Controls a ranged enemy that patrols until it sees the player, then chases, fires a bullet on a
 * timer and sometimes blinks a short way along its line. Update checks range, sight, the ice stone
 * and facing each frame and hands timed actions to two coroutines. Both coroutines set
 * _isAttacking, which blocks new actions until they clear it, and both re-roll the attack timer.
 * PatrolScript is disabled in Awake and switched on or off here as the player is lost or seen
 * again. While _isDodging holds after a blink, touching the player deals damage.
 */
using System.Collections;
using Pathfinding;
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Ennemies.Slime
{
    public class SlimeIa : MonoBehaviour
    {
        public float startTimeBetweenAttack;
        public GameObject bulletSprite;
        public Transform bulletTransform;

        [Header("Dodge")] public ParticleSystem dodgeParticle;

        public Transform dodgeRightChecker;

        [Header("Sounds")] public AudioClip wakeupSound;

        public AudioClip teleportOnSound;
        public AudioClip teleportOffSound;
        /// <summary>
        /// Starts at 6, so the first dodge can come after 6 s spent within close range; each dodge
        /// resets it to 8.
        /// </summary>
        private float _timeBetweenDodge = 6;
        /// <summary>
        /// Seconds out of sight before patrol resumes; it counts down only while the player is not
        /// seen.
        /// </summary>
        private float _trackCooldown = 8;
        private EnnemySystem _ennemySystem;
        private Animator _animator;
        private AIDestinationSetter _aiDestinationSetter;
        private Rigidbody2D _rigidbody2D;
        private PatrolScript _patrolScript;
        private AIPath _aipath;
        /// <summary>
        /// Starts at 0, so the first bullet fires on the first frame within 15 units.
        /// </summary>
        private float _timeBetweenAttack;
        private bool _isAttacking;
        private float _iaSpeed;
        private bool _isDodging;
        private BoxCollider2D _boxCollider2D;
        private SpriteRenderer _spriteRenderer;
        private AudioSource _audioSource;
        private static readonly int Attack = Animator.StringToHash("Attack");

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            _boxCollider2D = GetComponent<BoxCollider2D>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _aipath = GetComponent<AIPath>();
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _animator = GetComponent<Animator>();
            _ennemySystem = GetComponent<EnnemySystem>();
            _iaSpeed = _aipath.maxSpeed;
            _isDodging = false;
            _patrolScript = GetComponent<PatrolScript>();
            _patrolScript.enabled = false;
        }

        private void Update()
        {
            // A negative health value returns before the IsDead check below, so movement is left
            // as it was.
            if (_ennemySystem.GlobalVariables == null ||
                _ennemySystem.GlobalVariables.GetPlayerGameObject() == null
                || _ennemySystem.WhatIsCurrentHealth() < 0) return;

            if (_ennemySystem.IsDead)
            {
                _aipath.canMove = false;
                return;
            }

            var distance = Vector3.Distance((Vector2)transform.position,
                (Vector2)_ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position);

            // Beyond 75 units only canMove is cleared; timers and patrol state are left alone.
            if (distance > 75)
            {
                _aipath.canMove = false;
                return;
            }

            if (!_ennemySystem.PlayerInSight())
            {
                // Out of sight with patrol off, the cooldown drains, and when it reaches zero a
                // "?" shows once and patrol starts. While patrolling it keeps draining with no
                // further effect.
                if (_patrolScript.enabled || _trackCooldown > 0)
                {
                    _trackCooldown -= Time.deltaTime;
                    return;
                }

                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "?",
                    new Color32(241, 230, 255, 255), 16, false);
                _patrolScript.enabled = true;
                return;
            }

            // If patrol is still on here, the player has just been re-spotted. The wake-up sound
            // plays and "!" shows. In sight, the cooldown resets to 8.
            _trackCooldown = 8;
            if (_patrolScript.enabled)
            {
                _audioSource.clip = wakeupSound;
                _audioSource.Play();
                _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "!",
                    new Color32(241, 230, 255, 255), 16, false);
            }

            _patrolScript.enabled = false;

            _aiDestinationSetter.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;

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


            // Moving right sets rotation 0 and moving left -180; speeds within 0.01 of zero keep
            // the current facing.
            if(_aipath.velocity.x >= 0.01f)
            {
                transform.eulerAngles = new Vector3(0f, 0f, 0f);
            }
            else if(_aipath.velocity.x <= -0.01f)
            {
                transform.eulerAngles = new Vector3(0f, -180f, 0f);
            }

            // Within 5 units the box collider becomes a trigger, so the slime passes through the
            // player, and this is one route by which OnTriggerEnter2D sees the contact.
            _boxCollider2D.isTrigger = distance < 5;
            // The IsDead term is already false past the earlier return; here patrol is also
            // already off.
            _aipath.canMove = !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_ennemySystem.IsDead
                                                                                     && !_isAttacking && !_patrolScript.enabled;

            // Inside 15 units the Hit test alone decides canMove, and only here do the dodge and
            // attack timers tick.
            if (!(distance < 15) || _isAttacking) return;
            _aipath.canMove = !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit");
            _timeBetweenDodge -= Time.deltaTime;

            _aipath.canSearch = true;


            if (_timeBetweenAttack <= 0)
            {
                StartCoroutine(AttackCoolDown());
            }
            else
            {
                // Scaled by animator speed, so under ice (0.3) a 3 s wait takes 10 s.
                _timeBetweenAttack -= Time.deltaTime * _animator.speed;
            }

            // A dodge needs the dodge timer expired, no attack just started, and a roll of 41–99
            // out of 0–99. That is about 59% per frame, so it fires almost as soon as it is ready.
            if (Random.Range(0, 100) <= 40 || !(_timeBetweenDodge <= 0) || _isAttacking) return;
            StartCoroutine(InvisibilityPeriod());
        }


        /// <summary>
        /// Blink dodge: after 0.1 s the slime is hidden and its collider off for 0.5 s, then it
        /// reappears ahead, behind or in place, and for 1 s more contact hurts the player.
        /// _isAttacking is held through the whole sequence.
        /// </summary>
        private IEnumerator InvisibilityPeriod()
        {
            _aipath.canMove = false;
            _timeBetweenDodge = 8;
            _isAttacking = true;
            yield return new WaitForSeconds(0.1f);
            _audioSource.clip = teleportOnSound;
            _audioSource.Play();
            _boxCollider2D.enabled = false;
            _spriteRenderer.enabled = false;
            // The vanish point is captured here and is also where it reappears if neither side
            // passes.
            var currentPosition = transform.position;
            Instantiate(dodgeParticle, currentPosition, Quaternion.identity);
            yield return new WaitForSeconds(0.5f);
            // Linecasts check for walls 4 units ahead of and behind the start point. The downward
            // raycasts below check for floor under dodgeRightChecker, ahead, and 4 units behind it.
            var facing = transform.right.x > 0 ? 1 : -1;
            var hitL = Physics2D.Linecast(currentPosition,
                new Vector2(currentPosition.x + 4 * facing, currentPosition.y), LayerMask.GetMask("Foreground"));
            var hitR = Physics2D.Linecast(currentPosition,
                new Vector2(currentPosition.x - 4 * facing, currentPosition.y), LayerMask.GetMask("Foreground"));


            var position2 = dodgeRightChecker.position;
            var hitRight = Physics2D.Raycast(position2, Vector2.down, 1,
                LayerMask.GetMask("Foreground"));
            var hitLeft = Physics2D.Raycast(new Vector2(position2.x - 4 * facing, position2.y), Vector2.down, 1,
                LayerMask.GetMask("Foreground"));

            // It moves 3 units ahead when that side has floor and no wall, else 3 units back under
            // the same test. Otherwise it reappears where it vanished.
            switch ((bool)hitRight.collider)
            {
                case true when !hitL.collider:
                    currentPosition = new Vector3(
                        currentPosition.x +
                        (facing * 3),
                        currentPosition.y,
                        currentPosition.z);
                    break;
                default:
                {
                    if (hitLeft.collider && !hitR.collider)
                        currentPosition = new Vector3(
                            currentPosition.x +
                            (facing * -3),
                            currentPosition.y,
                            currentPosition.z);
                    break;
                }
            }

            transform.position = currentPosition;
            Instantiate(dodgeParticle, currentPosition, Quaternion.identity);
            _boxCollider2D.enabled = true;
            _spriteRenderer.enabled = true;
            _audioSource.clip = teleportOffSound;
            _audioSource.Play();

            var timer = 1f;
            while (timer > 0f)
            {
                timer -= Time.deltaTime;
                // Stays true for about 1 s of frame time, the window OnTriggerEnter2D checks for
                // damage.
                _isDodging = true;
                yield return null;
            }

            _isDodging = false;

            // With startTimeBetweenAttack 3 this gives 2 to 4 s before the next bullet.
            _timeBetweenAttack = Random.Range(startTimeBetweenAttack - 1, startTimeBetweenAttack + 1);
            _isAttacking = false;

            _aipath.canSearch = true;
            _aipath.canMove = true;
        }

        /// <summary>
        /// Bullet attack: freezes the slime for 0.5 s while the Attack trigger plays, then spawns
        /// the bullet and restores movement.
        /// </summary>
        private IEnumerator AttackCoolDown()
        {
            _rigidbody2D.velocity = Vector2.zero;
            _isAttacking = true;
            // The next wait is rolled here but ticks only after _isAttacking clears, since Update
            // returns early while it is set.
            _timeBetweenAttack = Random.Range(startTimeBetweenAttack - 1, startTimeBetweenAttack + 1);
            _animator.SetTrigger(Attack);

            // Zero speed and acceleration stop AIPath from pushing the body during the windup.
            _aipath.maxSpeed = 0;
            _aipath.maxAcceleration = 0;
            _aipath.canMove = false;
            _aipath.canSearch = false;

            yield return new WaitForSeconds(0.5f);

            Instantiate(bulletSprite, bulletTransform.position, Quaternion.identity);

            // Sets fixed values 8 and 6, not the Awake speed; Update rewrites maxSpeed from
            // _iaSpeed on the next in-sight frame, while acceleration stays 8.
            _aipath.maxAcceleration = 8;
            _aipath.maxSpeed = 6;
            _aipath.canSearch = true;
            _aipath.canMove = true;
            _isAttacking = false;
        }

        /// <summary>
        /// Contact deals 15 only during the window after a blink; at other times trigger contacts
        /// do nothing.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Player") && _isDodging)
                collision.GetComponent<PlayerSystem>().TakeDamage(15);
        }
    }
}
