/*
 * Drives a final boss that stays idle and muted until HasBossStarted is set. Once started, it
 * chases the player with an A* path agent and, each time its cooldown runs out, picks one of four
 * coroutine attacks: a jump slam, a minion spawn, a double rush or a twin laser. Update owns the
 * choice and the countdown, while each coroutine sets _isAttacking so Update stops steering and
 * rolling, then clears it and writes a new cooldown. The jump and rush set _currentAttack, which
 * the trigger handler reads to decide contact damage. An ice stone slows movement, animation and
 * the cooldown together.
 */
using Pathfinding;
using Scenes.History._4___Frosty_Falls;
using Sprites._Frosty.Final_boss.laser;
using Sprites._Main_character.Scripts;
using Sprites.Ennemies;
using Sprites.Ennemies.Compi;
using UnityEngine;

namespace Sprites._Frosty.Final_boss
{
    public class FinalBossScript : MonoBehaviour
    {
        /// <summary>
        /// Animator parameter hashes, computed once so the coroutines never hash the names per
        /// call.
        /// </summary>
        private static readonly int AttackJump = Animator.StringToHash("Attack_Jump");
        private static readonly int AttackCreateEnnemi = Animator.StringToHash("Attack_CreateEnnemi");
        private static readonly int AttackRush = Animator.StringToHash("Attack_Rush");
        private static readonly int AttackLaser = Animator.StringToHash("Attack_Laser");

        /// <summary>
        /// Until this is true, Update only keeps the audio muted; Awake resets it to false.
        /// </summary>
        internal bool HasBossStarted;
        
        /// <summary>
        /// Lower bound in seconds of the cooldown drawn after each attack; the upper bound is this
        /// plus 2, or plus 1 to plus 3 after a minion spawn, so the default 4 gives 4 to 6 seconds.
        /// </summary>
        public float startTimeBetweenAttack = 4;
        /// <summary>
        /// Turned off for the whole jump and for each rush dash, and turned back on when they end.
        /// </summary>
        public BoxCollider2D hatPlatformCollider;

        [Header("Jump Attack")] 
        public BoxCollider2D jumpCollider;

        [Header("Create Ennemy Attack")] 
        public GameObject ennemySpawnObject;
        public GameObject ennemySpawnParticle;
        public Transform ennemySpawnTransform;
        public Transform ennemySpawnParticleTransform;

        [Header("Laser Attack")] 
        public Transform laserSpawn;
        public Transform laserSpawn2;
        public GameObject laserObject;
        /// <summary>
        /// Candidate first waypoints for each laser, which goes to the nearest one; the two
        /// movement paths are the routes followed after it, one per side of the boss.
        /// </summary>
        public Transform[] laserPaths;
        public Transform[] movementPathRight;
        public Transform[] movementPathLeft;
        
        
        private AIPath _aiPath;
        private Animator _animator;
        private EnnemySystem _ennemySystem;
        private Rigidbody2D _rigidbody2D;
        private AIDestinationSetter _aiDestinationSetter;
        private AudioSource _audioSource;

        private Level4Cinematics _level4Cinematics;
        
        /// <summary>
        /// Holds "jump" or "rush" only while those moves are in flight; any other value, including
        /// during the laser and spawn attacks, makes contact harmless in OnTriggerEnter2D.
        /// </summary>
        private string _currentAttack = "none";
        
        /// <summary>
        /// Path speed read from the agent in Awake, kept so the ice-stone slowdown can be undone.
        /// </summary>
        private float _iaSpeed;
        /// <summary>
        /// Counts down in Update and starts at 0, so the first attack is rolled on the first active
        /// frame.
        /// </summary>
        private float _timeBetweenAttack;
        /// <summary>
        /// Other attacks still needed before a minion spawn may be chosen; each jump, rush or laser
        /// lowers it, never below 0, and a spawn resets it to 2 through 5.
        /// </summary>
        private int _attacksBeforeCreateEnnemy = 2;
        private bool _isAttacking;

        private float _defaultVolume;


        private void Awake()
        {
            _level4Cinematics = FindObjectOfType<Level4Cinematics>();
            
            _aiDestinationSetter = GetComponent<AIDestinationSetter>();
            _audioSource = GetComponent<AudioSource>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _ennemySystem = GetComponent<EnnemySystem>();
            _animator = GetComponent<Animator>();
            _aiPath = GetComponent<AIPath>();
            
            HasBossStarted = false;

            // Stored so Update can restore it after muting; the path agent stays off until the
            // fight begins.
            _defaultVolume = _audioSource.volume;
            _iaSpeed = _aiPath.maxSpeed;
            _aiPath.enabled = false;
        }

        private void Update()
        {
            if (!HasBossStarted)
            {
                // Muted every frame while waiting, so the sound stays silent until the start.
                _audioSource.volume = 0;
                return;
            }
            
            // Nothing runs, not even the volume restore, while the globals or the player are
            // missing or the boss's health is spent.
            if(_ennemySystem.GlobalVariables == null || _ennemySystem.WhatIsCurrentHealth() <= 0 || _ennemySystem.GlobalVariables.GetPlayerGameObject() == null) return;
            
            _audioSource.volume = _defaultVolume;

            if (_ennemySystem.GlobalVariables.GetStoneSystem().GetCurrentStone() == "icestone")
            {
                // Ice stone: a third of the path speed and 0.3 animation speed; the cooldown below
                // is scaled by the same 0.3, so a 4 s cooldown lasts about 13.3 s.
                _aiPath.maxSpeed = _iaSpeed / 3;
                _animator.speed =  0.3f;
            }
            else
            {
                _aiPath.maxSpeed = _iaSpeed;
                _animator.speed =  1f;
            }
            
            // Enabled here rather than at start, so the agent only runs once all guards above
            // pass.
            _aiPath.enabled = true;
            _aiDestinationSetter.target = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform;
            // The agent may steer only when layer 0 is not in a Hit-tagged state, the boss is not
            // dead and no attack runs; the attack coroutines also set this themselves.
            _aiPath.canMove = !_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && !_ennemySystem.IsDead && !_isAttacking;

            // While a coroutine runs, neither a new attack nor the cooldown or facing is touched.
            if (_isAttacking) return;

            _aiPath.canSearch = true;
                
            if (_timeBetweenAttack <= 0 && !_isAttacking && _ennemySystem.WhatIsCurrentHealth() > 0)
            {
                var transform1 = transform;
                    
                // The ray is cast the way the jump goes, along the sign of the path velocity (right
                // when still). A hit blocks the jump.
                var hit = Physics2D.Raycast(transform1.position, Vector2.right * Mathf.Sign(_aiPath.velocity.x), 2, LayerMask.GetMask("Foreground"));

                // Picks 0 to 3. A guarded case that fails (jump with a wall ahead, spawn with the
                // counter above 0) starts nothing, and since the cooldown is still at or below 0
                // the roll repeats next frame.
                switch (Random.Range(0, 4))
                {
                    case 0 when !hit.collider:
                        StartCoroutine(JumpAttack());
                        break;
                    case 1 when _attacksBeforeCreateEnnemy <= 0:
                        StartCoroutine(CreateEnnemyAttack());
                        break;
                    case 2:
                        StartCoroutine(RushAttack());
                        break;
                    case 3:
                        StartCoroutine(LaserAttack());
                        break;
                }
            }
            else
            {
                // Faces right (y rotation -180) when moving right at 0.05 or more and left (0)
                // when moving left at 0.05 or more; between these the facing is kept.
                if (_aiPath.velocity.x >= 0.05f) transform.eulerAngles = new Vector3(0, -180, 0);
                else if (_aiPath.velocity.x <= -0.05f) transform.eulerAngles = new Vector3(0, 0, 0);
                    
                // Scaled by animator speed, so the cooldown slows along with the ice stone.
                _timeBetweenAttack -= Time.deltaTime * _animator.speed;
            }
        }

        /// <summary>
        /// Telegraphs with a "!" for 1.5 s, launches up and forward, falls under heavy gravity back
        /// to its start height, snaps to it, restores constraints and colliders, then draws a new
        /// cooldown.
        /// </summary>
        private System.Collections.IEnumerator JumpAttack()
        {
            // Direction and ground height are captured before the warning; Mathf.Sign of a zero
            // velocity gives 1, so a standing boss jumps right.
            var dir = Mathf.Sign(_aiPath.velocity.x);
            var currentY = transform.position.y;
                
            _isAttacking = true;
            _aiPath.canMove = false;
            _rigidbody2D.velocity = Vector2.zero;
            hatPlatformCollider.enabled = false;
            _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "!", new Color32(106, 104, 107, 255), 17, false);
                
            yield return new WaitForSeconds(1.5f);
                
            _animator.SetBool(AttackJump, true);
            _currentAttack = "jump";
                
            jumpCollider.enabled = false;
            // Only rotation frozen, lifting the Y lock for the jump; it is put back at the end.
            _rigidbody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
            // Applied in a single call: an upward push of 2600 and a sideways one of 200 times the
            // direction.
            _rigidbody2D.AddForce(new Vector2(dir * 200, 2600), ForceMode2D.Force);
                
            yield return new WaitForSeconds(0.5f);
                
            // Raises gravity for a fast fall; the loop waits each frame until the boss is back at
            // or below its start height.
            _rigidbody2D.gravityScale = 18;
            while (transform.position.y > currentY) yield return null;

            jumpCollider.enabled = true;
            // Snaps to the exact start height, since the loop exits only after the boss has
            // reached or passed below it.
            transform.position = new Vector3(transform.position.x, currentY, 0);
            _rigidbody2D.gravityScale = 1;

            _animator.SetBool(AttackJump, false);
            _currentAttack = "none";
            hatPlatformCollider.enabled = true;
            transform.position = new Vector3(transform.position.x, currentY, transform.position.z);
            // Y is frozen again, keeping the boss on its floor between jumps.
            _rigidbody2D.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
            _isAttacking = false;
            _aiPath.canMove = true;

            if (_attacksBeforeCreateEnnemy > 0) _attacksBeforeCreateEnnemy--;
            _timeBetweenAttack = Random.Range(startTimeBetweenAttack, startTimeBetweenAttack + 2);
        }

        /// <summary>
        /// Telegraphs, triggers the spawn animation, shows the particle 0.5 s later and the minion
        /// 0.2 s after that, then resumes after 0.3 s more.
        /// </summary>
        private System.Collections.IEnumerator CreateEnnemyAttack()
        {
            _isAttacking = true;
            _aiPath.canMove = false;
            _rigidbody2D.velocity = Vector2.zero;
            
            _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "!", new Color32(106, 104, 107, 255), 17, false);
            yield return new WaitForSeconds(1.5f);
            
            _animator.SetTrigger(AttackCreateEnnemi);
            
            yield return new WaitForSeconds(0.5f);
            Instantiate(ennemySpawnParticle, ennemySpawnParticleTransform.position, Quaternion.identity);
            
            yield return new WaitForSeconds(0.2f);
            var sbire = Instantiate(ennemySpawnObject, ennemySpawnTransform.position, Quaternion.identity);
            // The new minion is flagged and given this boss's EnnemySystem as its boss reference.
            sbire.GetComponent<CompiIa>().IsSbire = true;
            sbire.GetComponent<CompiIa>().FinalBoss = gameObject.GetComponent<EnnemySystem>();
            
            yield return new WaitForSeconds(0.3f);
            _isAttacking = false;
            _aiPath.canMove = true;

            // Int Random.Range excludes its max, so 2 to 5 other attacks must pass before the next
            // spawn.
            _attacksBeforeCreateEnnemy = Random.Range(2, 6);
            _timeBetweenAttack = Random.Range(startTimeBetweenAttack + 1, startTimeBetweenAttack + 3);
        }
        
        /// <summary>
        /// Two dashes: one along the path direction captured before the warning, then a 0.4 s
        /// pause, a 180 degree turn and one back the other way.
        /// </summary>
        private System.Collections.IEnumerator RushAttack()
        {
            var dir = Mathf.Sign(_aiPath.velocity.x);
            
            _isAttacking = true;
            _aiPath.canMove = false;
            _rigidbody2D.velocity = Vector2.zero;
            
            _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "!", new Color32(106, 104, 107, 255), 17, false);
            yield return new WaitForSeconds(1.5f);
            
            _animator.SetBool(AttackRush, true);
            _currentAttack = "rush";
            
            // A single Force call gives a short horizontal push of 5000 times the direction.
            _rigidbody2D.AddForce(new Vector2(5000 * dir, _rigidbody2D.velocity.y), ForceMode2D.Force);
            hatPlatformCollider.enabled = false;
            
            // The 0.2 s wait lets speed build before the loop below waits for it to fall to 1 or
            // less.
            yield return new WaitForSeconds(0.2f);
            
            while (System.Math.Abs(_rigidbody2D.velocity.x) > 1) yield return null;
            // Velocity and inertia are zeroed once the dash has slowed, so the boss stops dead.
            _rigidbody2D.velocity = Vector2.zero;
            _rigidbody2D.inertia = 0;
            
            _animator.SetBool(AttackRush, false);
            _currentAttack = "none";
            hatPlatformCollider.enabled = true;
            
            yield return new WaitForSeconds(0.4f);
            transform.Rotate(0f, 180f, 0f);
            _animator.SetBool(AttackRush, true);
            _currentAttack = "rush";
                
            _rigidbody2D.AddForce(new Vector2(5000 * (dir * -1), _rigidbody2D.velocity.y), ForceMode2D.Force);
            hatPlatformCollider.enabled = false;
            
            yield return new WaitForSeconds(0.2f);
                
            while (System.Math.Abs(_rigidbody2D.velocity.x) > 1) yield return null;
            _rigidbody2D.velocity = Vector2.zero;
            _rigidbody2D.inertia = 0;
            
            _animator.SetBool(AttackRush, false);
            _currentAttack = "none";
            hatPlatformCollider.enabled = true;
            
            _isAttacking = false;
            _aiPath.canMove = true;
                
            if (_attacksBeforeCreateEnnemy > 0) _attacksBeforeCreateEnnemy--;
            _timeBetweenAttack = Random.Range(startTimeBetweenAttack, startTimeBetweenAttack + 2);
        }

        /// <summary>
        /// Fires two lasers from two spawn points; both first enter through laserPaths, then follow
        /// the left or right movement path by the player's side.
        /// </summary>
        private System.Collections.IEnumerator LaserAttack()
        {
            // True when the player is right of the boss before the 1.5 s warning, so the lasers go
            // to that side even if the player crosses during it.
            var dist = _ennemySystem.GlobalVariables.GetPlayerGameObject().transform.position.x > transform.position.x;
            
            _isAttacking = true;
            _aiPath.canMove = false;
            _rigidbody2D.velocity = Vector2.zero;
            
            _ennemySystem.GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "!", new Color32(106, 104, 107, 255), 17, false);
            yield return new WaitForSeconds(1.5f);

            _animator.SetTrigger(AttackLaser);
            
            yield return new WaitForSeconds(0.7f);
            
            var laser1 = Instantiate(laserObject, laserSpawn.position, laserSpawn.rotation);
            // Set right after Instantiate: the laser's Awake has already started its movement,
            // which waits while PathList is null, and both fields are in place before its next
            // frame.
            laser1.GetComponent<FinalBossLaserScript>().PathList = laserPaths;
            var laser2 = Instantiate(laserObject, laserSpawn2.position, laserSpawn2.rotation);
            laser2.GetComponent<FinalBossLaserScript>().PathList = laserPaths;

            if (!dist)
            {
                laser1.GetComponent<FinalBossLaserScript>().MovementPath = movementPathLeft;
                laser2.GetComponent<FinalBossLaserScript>().MovementPath = movementPathLeft;
            }
            else
            {
                laser1.GetComponent<FinalBossLaserScript>().MovementPath = movementPathRight;
                laser2.GetComponent<FinalBossLaserScript>().MovementPath = movementPathRight;
            }
                
            yield return new WaitForSeconds(0.8f);
                
            _isAttacking = false;
            _aiPath.canMove = true;
                
            if (_attacksBeforeCreateEnnemy > 0) _attacksBeforeCreateEnnemy--;
            _timeBetweenAttack = Random.Range(startTimeBetweenAttack, startTimeBetweenAttack + 2);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only a player entering contact during a jump or rush is hurt, once per entry: 30 for
            // a jump, 20 plus a grab for a rush.
            if(!other.CompareTag("Player") || _currentAttack == "none") return;

            switch (_currentAttack)
            {
                case "jump":
                    other.GetComponent<PlayerSystem>().TakeDamage(30);
                    break;
                
                case "rush":
                    other.GetComponent<PlayerSystem>().TakeDamage(20);
                    other.GetComponent<PlayerSystem>().Grabbed();
                    break;
            }
        }

        /// <summary>
        /// Forwards to the scene cinematic object found in Awake to start the credits.
        /// </summary>
        public void StartEndCinematic()
        {
            _level4Cinematics.LaunchCredits_EditorOnly();
        }
    }
}
