/*
 * Runs a worm boss made of a head and up to four trailing segments. It does nothing until
 * StartBoss. After that, Update points the A* AIPath at the player, drags each segment toward the
 * one ahead and turns the chain to face the player. Once the cooldown is spent and the path is
 * short enough, ChooseAttack starts one of three attack coroutines. The _isAttacking flag links
 * them all: while it is set, pathing, the cooldown countdown and the chase facing are frozen, and
 * trigger contacts deal damage. Each attack clears the flag and sets a new cooldown when it ends,
 * or OnTriggerEnter2D does so when a contact cuts it short. FixedUpdate separately lifts the head
 * off nearby ground.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Sprites._Main_character.Scripts;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;

namespace Sprites.Ennemies.Giant_Worm
{
    public class GiantWormIa : MonoBehaviour
    {
        [Header("Worm Body")]
        public GameObject body1;
        public GameObject body2;
        public GameObject body3;
        public GameObject rear;
        public GameObject parent;

        [Header("Prefabs")]
        public GameObject digHole;
        public GameObject wormPrefab;
        public GameObject wormPrefabParticle;
        public UnityEvent dieEvent;

        [Header("Materials")]
        public Material idleMat;
        public Material attackMat;
        
        /// <summary>
        /// Set only by ActivateBoss; Update returns at once while it is false.
        /// </summary>
        private bool _bossActivated;
        private bool _isAttacking;
        /// <summary>
        /// True only during DownDash until its first ground or player contact, which then leaves a
        /// hole instead of ending the attack.
        /// </summary>
        private bool _isDigging;
        /// <summary>
        /// Counts down only while not attacking, so the first attack can come 5 s after activation
        /// at the earliest.
        /// </summary>
        private float _attackCooldown = 5f;
        private GlobalVariables _globalVariables;
        private AIDestinationSetter _aiDestinationSetter;
        private AIPath _aiPath;
        private Animator _animator;
        private Vector3 _startPos;
        private SpriteRenderer _spriteRenderer;


        /// <summary>
        /// Public entry that wakes the boss; the work is done in the ActivateBoss coroutine.
        /// </summary>
        public void StartBoss()
        {
            StartCoroutine(ActivateBoss());
        }
        private IEnumerator ActivateBoss()
        {
            _bossActivated = true;
            _aiPath.canMove = true;
            // Moves the head back to the position recorded in Awake before chasing starts.
            transform.position = _startPos;
            _aiPath.canMove = true;
            yield return null;
        }
        
        void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _startPos = transform.position;
            _animator = GetComponent<Animator>();
            _aiPath = GetComponent<AIPath>();
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _globalVariables = FindObjectOfType<GlobalVariables>();
        }

        void Update()
        {
            if (!_bossActivated) return;
            // The target is refreshed from GlobalVariables on every frame.
            _aiDestinationSetter.target = _globalVariables.GetPlayerGameObject().transform;
            if (_aiDestinationSetter.target == null) return;
            // Pathing is resumed here only outside Hit animations and attacks, both of which turn
            // it off.
            if (!_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_isAttacking)
            {
                _aiPath.enabled = true;
                _aiPath.canMove = true;
            }

            // remainingDistance is the distance left along the current path, so attacks start only
            // within 15 units of path to the player.
            if (_attackCooldown <= 0f && _aiPath.remainingDistance < 15f && !_isAttacking)
            {
                ChooseAttack();
            }
            else if(!_isAttacking)
            {
                _attackCooldown -= Time.deltaTime;
            }

            if (body1 != null)
            {
                // Each segment moves 18% of its gap toward the one ahead per frame, e.g. a 10-unit
                // gap becomes 8.2; body2 onward read the previous segment, so a segment needs the
                // ones before it assigned.
                body1.transform.position = Vector3.Lerp(body1.transform.position, transform.position, .18f);
            }

            if (body2 != null)
            {
                body2.transform.position = Vector3.Lerp(body2.transform.position, body1.transform.position, .18f);
            }

            if (body3 != null)
            {
                body3.transform.position = Vector3.Lerp(body3.transform.position, body2.transform.position, .18f);
            }
            if (rear != null)
            {
                rear.transform.position = Vector3.Lerp(rear.transform.position, body3.transform.position, .18f);
            }
            // During attacks the coroutines control rotation, so the chase facing below is
            // skipped.
            if(_isAttacking) return;
            
            Vector2 dir = _aiDestinationSetter.target.position - transform.position;
            dir.Normalize();
            float rotationZ = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            // The angle works out to rotationZ + 270°, which turns local up toward the target;
            // e.g. a target straight to the right gives rotationZ 0 and z 270.
            transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
            
            if (body1 != null)
            {
                body1.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
            }

            if (body2 != null)
            {
                body2.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
            }
            if (body3 != null)
            {
                body3.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
            }
            if (rear != null)
            {
                rear.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
            }
        }
        

        void ChooseAttack()
        {
            // Pathing is switched off for the attack; Update does not switch it back on while
            // _isAttacking is set.
            _aiPath.enabled = false;
            GetComponent<SpriteRenderer>().material = attackMat;
            // Integer Random.Range excludes its max, so each of the three cases is equally likely.
            switch (UnityEngine.Random.Range(0, 3))
            {
                case 0:
                    StartCoroutine(Sinusoidal());
                    break;
                case 1:
                    StartCoroutine(WormSummon());
                    break;
                case 2:
                    // If the target is at or below this height, no attack starts. _isAttacking
                    // stays false and the cooldown stays spent, so Update resumes pathing and
                    // rolls again on the next frame.
                    if(_aiDestinationSetter.target.position.y > 498f)
                        StartCoroutine(DownDash());
                    break;
            }
        }

        IEnumerator Sinusoidal()
        {
            _isAttacking = true;

            // pos is the sweep's base line; the sine offset is added on top of it each frame, so
            // the wave never accumulates.
            Vector3 pos = transform.localPosition;
            // The head's local up points at the target (see Update), so the sweep goes the way
            // the target lies.
            if (transform.up.x > 0)
            {
                var timer = 3f;
            
                
                while (timer > 0f)
                {
                    // 5 units per second for 3 s, 15 units in all, with a wave of ±1.5 units at 7
                    // rad/s.
                    pos += Vector3.right * (Time.deltaTime * 5f);
                    transform.localPosition = pos + Vector3.up * (Mathf.Sin(Time.time * 7f) * 1.5f);
            
                    timer -= Time.deltaTime;
                
                    yield return null;
                }
            
            }
            else
            {
                var timer = 3f;
            
                
                while (timer > 0f)
                {
                    pos -= Vector3.right * (Time.deltaTime * 5f);
                    transform.localPosition = pos + Vector3.up * (Mathf.Sin(Time.time * 7f) * 1.5f);
            
                    timer -= Time.deltaTime;
                
                    yield return null;
                }
            }

            

            _isAttacking = false;
            // Integer range, so the new cooldown is 5 to 9 s.
            _attackCooldown = UnityEngine.Random.Range(5, 10);
            _aiPath.enabled = true;
            _spriteRenderer.material = idleMat;
        }

        /// <summary>
        /// Rises straight up and summons a worm midway; it uses all four segment references
        /// directly, so each must be set.
        /// </summary>
        IEnumerator WormSummon()
        {
            _isAttacking = true;
            var timer = 1.2f;

            while (timer > 0f)
            {
                // This direction always points straight up, giving rotationZ 90 and a z angle of
                // 360, the upright pose.
                Vector2 dir = new Vector2(transform.position.x, transform.position.y + 10f) - (Vector2)transform.position;
                dir.Normalize();
                float rotationZ = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body1.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body2.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body3.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                rear.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                // 10 units per second for 1.2 s lifts the head about 12 units before the spawn.
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + 10f * Time.deltaTime, transform.localPosition.z);
            
                timer -= Time.deltaTime;
                
                yield return null;
            }
            yield return new WaitForSeconds(1f);
            // The spawns appear at the head after a further 1 s pause.
            Instantiate(wormPrefab, transform.position, quaternion.identity);
            Instantiate(wormPrefabParticle, transform.position, quaternion.identity);
            
            
            _spriteRenderer.material = idleMat;
            // Second rise: 8 units per second for 1.6 s, about 12.8 units. It still counts as
            // attacking, so a contact can end it early.
            timer = 1.6f;
            
            while (timer > 0f)
            {
                Vector2 dir = new Vector2(transform.position.x, transform.position.y + 10f) - (Vector2)transform.position;
                dir.Normalize();
                float rotationZ = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body1.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body2.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body3.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                rear.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + 8f * Time.deltaTime, transform.localPosition.z);
            
                timer -= Time.deltaTime;
                yield return null;
            }
            
            _isAttacking = false;
            // The summon gets a longer cooldown, 20 to 24 s.
            _attackCooldown = UnityEngine.Random.Range(20, 25);
            _aiPath.enabled = true;
        }

        IEnumerator DownDash()
        {
            _isAttacking = true;
            _isDigging = true;

            var timer = 1f;
            
            while (timer > 0f)
            {
                Vector3 transformPosition = transform.position;
                // Points straight down: rotationZ is -90 and z is 180, so local up faces downward.
                Vector2 dir = new Vector2(transformPosition.x, transformPosition.y - 20f) - (Vector2)transformPosition;
                dir.Normalize();
                float rotationZ = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body1.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body2.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body3.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                rear.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                // Dives at 30 units per second for 1 s, about 30 units.
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y -30f * Time.deltaTime, transform.localPosition.z);
            
                timer -= Time.deltaTime;
                yield return null;
            }
            _isAttacking = false;
            _attackCooldown = UnityEngine.Random.Range(5, 10);
            _aiPath.enabled = true;
            GetComponent<SpriteRenderer>().material = idleMat;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // Contacts count only during an attack, and only with Player or Foreground.
            if(!_isAttacking) return;
            if(!other.CompareTag("Player") && !other.CompareTag("Foreground")) return;
            if (other.CompareTag("Player"))
            {
                // Player contact deals a fixed 15 damage, then falls through to the shared
                // handling below.
                other.GetComponent<PlayerSystem>().TakeDamage(15);
            }

            {
                // A dive's first contact leaves a dig hole 0.5 below the head and the dive
                // continues. Any later contact, or any contact during the other attacks, ends the
                // attack.
                if (_isDigging)
                {
                    _isDigging = false;
                    var dtPosition = transform.position;
                    Vector3 position = dtPosition;
                    Instantiate(digHole, new Vector3(position.x, position.y -0.5f, position.z), quaternion.identity);
                }
                else
                {
                    _attackCooldown = UnityEngine.Random.Range(5, 10);
                    _isAttacking = false;
                    _aiPath.enabled = true;
                    GetComponent<SpriteRenderer>().material = idleMat;
                    // StopAllCoroutines skips the running attack's closing steps, so the cooldown,
                    // flag, pathing and material are restored here first.
                    StopAllCoroutines();
                }
            }

        }

        /// <summary>
        /// Public rise that orients the chain like DownDash (local up pointing down) while moving
        /// up 7 units per second, 4.9 units over 0.7 s; it changes no attack flags or cooldown.
        /// </summary>
        public IEnumerator UpDash()
        {
            var timer = .7f;
            
            while (timer > 0f)
            {
                Vector3 transformPosition = transform.position;
                Vector2 dir = new Vector2(transformPosition.x, transformPosition.y - 20f) - (Vector2)transformPosition;
                dir.Normalize();
                float rotationZ = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body1.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body2.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                body3.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                rear.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (rotationZ + 90f)));
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + 7f * Time.deltaTime, transform.localPosition.z);
            
                timer -= Time.deltaTime;
                yield return null;
            }
        }

        private void FixedUpdate()
        {
            // Casts 2 units down against the Foreground layer only; this runs even before the boss
            // is activated.
            var raycast = Physics2D.Raycast(transform.position, Vector2.down, 2f, LayerMask.GetMask("Foreground"));
            if (!raycast.collider) return;
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the head is pushed up
            // 2 units per second while ground is within 2 units.
            transform.Translate(Vector2.up * (2f * Time.deltaTime));
        }
    }
}
