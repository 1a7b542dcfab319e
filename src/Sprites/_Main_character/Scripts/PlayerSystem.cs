/*
 * Runs the player's combat and survival state: health and shield, melee, dash and bow attacks,
 * poison, grab and knockback, the camera view zoom, and lifetime stats and quest milestones kept
 * in PlayerPrefs. Awake reads the saved values and starts InitHud, which fills the HUD after a
 * short delay through the shared GlobalVariables hub. Each frame, Update resets movement physics,
 * applies the water or stone overrides in that order, then handles at most one bow or melee action
 * behind a shared cooldown. Damage and healing come in through the public methods, which update
 * the HUD and stats and may start coroutines that take control away from PlayerScript and
 * PlayerMovement for a while.
 */
using System.Collections;
using Cinemachine;
using Rewired;
using Sprites.Ennemies;
using Sprites._Main_character.Controller_scripts.Scripts.Player;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;

namespace Sprites._Main_character.Scripts {
    /// <summary>
    /// Sits on the player object beside CharacterController2D, PlayerScript, Rigidbody2D,
    /// PlayerMovement, StoneSystem and Animator, which Awake fetches with GetComponent. The
    /// internal flags IsPlayerOnLadder, IsPushing and IsPlayerInWater are only read in this class,
    /// never set, and Update uses them every frame to pick physics values.
    /// </summary>
    public class PlayerSystem : MonoBehaviour
    {
        /// <summary>
        /// Found once in Awake with FindObjectOfType; every HUD, input, game manager and XP call in
        /// this class goes through it.
        /// </summary>
        internal GlobalVariables GlobalVariables;
        /// <summary>
        /// Cap for _currentHealth; GetHealth clamps to it and a new game starts at it.
        /// </summary>
        public int maxHealth;
        /// <summary>
        /// Cap for _currentShield; GetShield clamps to it. A new game starts the shield at 0, not
        /// at this value.
        /// </summary>
        public int maxShield;
        /// <summary>
        /// Set in Awake only when a saved game exists (hasGame is 1); otherwise it stays 0 until
        /// InitHud sets it to maxHealth 0.3 s later.
        /// </summary>
        private int _currentHealth;
        private int _currentShield;
        internal int CurrentXp;
        /// <summary>
        /// Read from the saved "maxArrows" key, default 5; Update shows it as "/N" in the HUD every
        /// frame.
        /// </summary>
        internal int MaxArrows;
        internal int ArrowDamage;
        /// <summary>
        /// Saved arrow count, default 0. BowAttack decrements it only when a shot is actually
        /// released.
        /// </summary>
        internal int ArrowsLeft;
        public GameObject arrow;
        public Transform bowSpawn;
        /// <summary>
        /// Limits the "cannot do that now" message to once per 2 seconds while view changes are
        /// locked.
        /// </summary>
        private float _viewChangeTimer = 2f;
        /// <summary>
        /// Animator parameter hashes are computed once so each frame's GetBool, SetBool and
        /// SetTrigger calls skip the string lookup.
        /// </summary>
        private static readonly int IsDashing = Animator.StringToHash("IsDashing");
        private static readonly int Bow = Animator.StringToHash("Bow");
        private static readonly int Hit = Animator.StringToHash("Hit");
        private static readonly int Change = Animator.StringToHash("Change");
        private static readonly int Poison1 = Animator.StringToHash("Poison");
        private static readonly int Thrown = Animator.StringToHash("Thrown");

        [Space(10f)]
        public GameObject hitEffect;

        /// <summary>
        /// One cooldown shared by the bow and melee; the dash hit only checks it and never resets
        /// it. It counts down in Update only on frames where neither attack fired.
        /// </summary>
        internal float TimeBetweenAttack;
        public float startTimeBetweenAttack;
        public Transform attackPos;
        public float attackRange;
        public LayerMask whatIsEnnemy;
        /// <summary>
        /// Loaded from the saved "cacDamage" key in Awake. Update uses it only for the firestone
        /// bonus, while the base melee damage is re-read from PlayerPrefs every frame.
        /// </summary>
        public int currentWeaponDamage;
        
        [FormerlySerializedAs("VirtualCamera")]
        public CinemachineVirtualCamera virtualCamera;

        private float _initialSpeed;
        private Vector3 _defaultScale;
        private bool _playerInvincibility;
        internal bool IsPlayerOnLadder;
        internal bool IsPushing;
        /// <summary>
        /// Fixed buffer for OverlapCircleNonAlloc, so one swing or dash frame reaches at most 5
        /// colliders, even with more enemies in range.
        /// </summary>
        private readonly Collider2D[] _enemiesToDamage = new Collider2D[5];

        private Animator _animator;
        private StoneSystem _stoneSystem;
        private PlayerMovement _playerMovement;
        private Rigidbody2D _rigidbody2D;
        private PlayerScript _playerScript;
        private CharacterController2D _characterController2D;

        private bool _canChangeView;
        private bool _isAlreadyDead;
        internal bool IsPlayerInWater;
        private bool _isPoison;
        internal bool IsGrabbed;

        /// <summary>
        /// Loads saved stats and caches components. HUD work is left to InitHud because the HUD is
        /// only touched after GlobalVariables is enabled there.
        /// </summary>
        private void Awake() {
            GlobalVariables = FindObjectOfType<GlobalVariables>();

            // PlayerPrefs defaults apply on first launch: 5 max arrows and 30 bow damage.
            MaxArrows = PlayerPrefs.GetInt("maxArrows", 5);
            ArrowDamage = PlayerPrefs.GetInt("bowDamage", 30);
            
            
            _canChangeView = true;
            
            ArrowsLeft = PlayerPrefs.GetInt("arrows", 0);
            
            // Y and Z of this scale are restored every frame in Update, which is what undoes the
            // updownstone flip.
            _defaultScale = transform.localScale;
            _characterController2D = GetComponent<CharacterController2D>();
            _playerScript = GetComponent<PlayerScript>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _playerMovement = GetComponent<PlayerMovement>();
            _stoneSystem = GetComponent<StoneSystem>();
            _animator = GetComponent<Animator>();
            // Captures the inspector run speed before Update starts overwriting runSpeed. It is
            // the base for the speedstone multiplier and the value left in place while on a
            // ladder.
            _initialSpeed = GetComponent<PlayerMovement>().runSpeed;

            currentWeaponDamage = PlayerPrefs.GetInt("cacDamage", 20);
            
            CurrentXp = PlayerPrefs.GetInt("XP");

            // hasGame set to 1 means a saved run exists, so health and shield are restored from
            // it; a missing PlayerHealth key falls back to full health.
            if (PlayerPrefs.GetInt("hasGame", 0) == 1) {
                _currentHealth = PlayerPrefs.GetInt("PlayerHealth", maxHealth);
                _currentShield = PlayerPrefs.GetInt("PlayerShield", 0);
            }
            StartCoroutine(InitHud());
        }
        
        /// <summary>
        /// After 0.3 s it enables GlobalVariables and only then reads the HUD through it. For a new
        /// game it hides the arrows panel and timer and sets health to maxHealth and shield to 0,
        /// then syncs the bar sliders and texts with the current values.
        /// </summary>
        private IEnumerator InitHud() {
            yield return new WaitForSeconds(0.3f);
            GlobalVariables.enabled = true;
            if (PlayerPrefs.GetInt("hasGame", 0) != 1) {
                GlobalVariables.GetHud().arrowsPanel.SetActive(false);
                GlobalVariables.GetHud().timeText.gameObject.SetActive(false);
                _currentHealth = maxHealth;
                _currentShield = 0;
            }
            GlobalVariables.GetHud().currentArrowsText.text ="  x" + ArrowsLeft;
            GlobalVariables.GetStoneSystem().cvs.m_Profile.TryGet(out ColorAdjustments color);
            // Sets the post exposure of the ColorAdjustments override in the StoneSystem volume
            // profile to 0.2 at startup.
            color.postExposure.value = 0.2f;
            // The shield bar starts hidden even when a saved game restored some shield.
            GlobalVariables.GetHud().shieldbar.SetActive(false);
            GlobalVariables.GetHud().healthbarSlider.maxValue = maxHealth;
            GlobalVariables.GetHud().shieldbarSlider.maxValue = maxShield;
            GlobalVariables.GetHud().healthbarText.text = WhatIsCurrentHealth() + "/" + maxHealth;
            GlobalVariables.GetHud().shieldbarText.text = WhatIsCurrentShield() + "/" + maxShield;
            GlobalVariables.GetHud().healthbarSlider.value = WhatIsCurrentHealth();
            GlobalVariables.GetHud().shieldbarSlider.value = WhatIsCurrentShield();
            GlobalVariables.GetHud().UpdateLife();
        }
        
        private void Update() {
            // Returning early while paused also freezes the attack cooldown, the view timer and
            // the death check.
            if (GlobalVariables.GetPauseScreen().IsGameInPause()) {
                return;
            }

            // When view changes are allowed, holding View widens the field of view at 80 degrees
            // per second until it passes 130, and releasing narrows it back toward 100. Going from
            // 100 to 130 takes about 30 / 80 = 0.375 s. The last frame's step can overshoot either
            // limit slightly.
            if (_canChangeView) {
                if (GlobalVariables.GetPlayer().GetButtonSinglePressHold("View")) {
                    if (virtualCamera.m_Lens.FieldOfView < 130f) {
                        virtualCamera.m_Lens.FieldOfView += 80f * Time.deltaTime;
                    }
                }
                else if (virtualCamera.m_Lens.FieldOfView > 100f) {
                    virtualCamera.m_Lens.FieldOfView -= 80f * Time.deltaTime;
                }
            }
            else {
                // When view changes are locked, pressing View shows the message at most once per 2
                // s. The timer keeps counting down while View is not held, so after 2 s of rest
                // the next press shows the message at once. The timer resets even when CanPlay is
                // false and no message is shown.
                if (GlobalVariables.GetPlayer().GetButtonSinglePressHold("View")) {
                    if (_viewChangeTimer <= 0f) {
                        _viewChangeTimer = 2f;
                        if (_playerScript.CanPlay) {
                            GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "cannot do that now",
                                new Color32(168, 98, 91, 255), 8, false);
                        }
                    }
                }
                _viewChangeTimer -= Time.deltaTime;     
            }

            // Adds one to the lifetime DeathCount once the Dead animation has played through
            // (normalizedTime of 1 or more). _isAlreadyDead is never cleared in this class, so
            // each instance counts at most one death.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Dead"))
            {
                if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f && !_isAlreadyDead)
                {
                    PlayerPrefs.SetInt("DeathCount", PlayerPrefs.GetInt("DeathCount", 0) + 1);
                    _isAlreadyDead = true;
                }
            }

            // Base melee damage is re-read from PlayerPrefs each frame; the firestone case below
            // swaps it for double currentWeaponDamage. With both at the default 20, a normal hit
            // deals 20 and a firestone hit deals 40.
            var damage = PlayerPrefs.GetInt("cacDamage", 20);
            var stone = _stoneSystem.GetCurrentStone();
            var attack = "Attack";

            GlobalVariables.GetHud().maxArrowsText.text = "/" + MaxArrows;
            
            // Physics are rebuilt from scratch every frame. Off a ladder, the land values replace
            // runSpeed with 43, so _initialSpeed only remains while on a ladder, where gravity,
            // mass and forces are left as they were.
            _playerMovement.runSpeed = _initialSpeed;
            if (!IsPlayerOnLadder) {
                if (!IsPushing) {
                    _animator.speed = 1;
                }
                _rigidbody2D.gravityScale = 4;
                _rigidbody2D.mass = 1;
                _characterController2D.m_JumpForce = 1000;
                _characterController2D.mDashForce = 10;
                _playerMovement.runSpeed = 43f;
            }

            // Runs after the land block and overrides it, so water wins: half animation speed,
            // lighter gravity, a jump force of 600 instead of 1000, and a run speed of 33.
            if (IsPlayerInWater) {
                if (!IsPushing) {
                    _animator.speed = 0.5f;
                }
                _rigidbody2D.gravityScale = 3.7f;
                _rigidbody2D.mass = 1.05f;
                _characterController2D.m_JumpForce = 600;
                _characterController2D.mDashForce = 4.2f;
                _playerMovement.runSpeed = 33f;
            }
            
            // While pushing, the animation freezes when horizontal velocity is exactly 0 and plays
            // at normal speed otherwise, overriding the water and land speeds.
            if (IsPushing) {
                _animator.speed = _characterController2D.Velocity.x == 0 ? 0 : 1;
            }
            
            // Restores the upright Y scale before the stone switch, so the updownstone flip lasts
            // only while that stone is active.
            transform.localScale = new Vector3(transform.localScale.x, _defaultScale.y, _defaultScale.z);
            if (stone != null)
            {
                // Stone effects are applied last and override the environment values. Speedstone
                // with _initialSpeed 40 gives 80 on land and 48 in water. Updownstone sets gravity
                // to -4 and mirrors the sprite vertically. Any other stone name changes nothing
                // here.
                switch (stone) {
                    case "firestone":
                        damage = currentWeaponDamage * 2;
                        attack = "Attack_Firestone";
                        break;
                    case "speedstone":
                        _playerMovement.runSpeed = IsPlayerInWater ? 1.2f * _initialSpeed : 2 * _initialSpeed;
                        _animator.speed = IsPlayerInWater ? 1.2f : 2f;
                        break;
                    case "updownstone":
                        _rigidbody2D.gravityScale = -4;
                        transform.localScale = new Vector3(transform.localScale.x, -_defaultScale.y, _defaultScale.z);
                        break;
                }
            }

            // A dash cancels the bow pose. BowAttack sees the cleared Bow bool and does not
            // release an arrow.
            if (_animator.GetBool(IsDashing)) {
                _animator.SetBool(Bow, false);
            }

            // While dashing, each living enemy in range gets TakeDamage(0) every frame. The
            // cooldown is never set here, so this repeats for as long as the dash lasts.
            if (_animator.GetBool(IsDashing) && TimeBetweenAttack <= 0)
            {
                var numberOfColliders = Physics2D.OverlapCircleNonAlloc(attackPos.position, attackRange, _enemiesToDamage, whatIsEnnemy);
                if (numberOfColliders > 0 && _enemiesToDamage != null && _enemiesToDamage.Length != 0)
                {
                    for(var i = 0; i < numberOfColliders; i++) {
                        // Colliders on the whatIsEnnemy layers are expected to carry an
                        // EnnemySystem; entries already dead are skipped.
                        if (_enemiesToDamage[i] == null) continue;
                        if (_enemiesToDamage[i].GetComponent<EnnemySystem>().IsDead == false) {
                            _enemiesToDamage[i].GetComponent<EnnemySystem>().TakeDamage(0);
                        }
                    }
                }
            }

            // Bow input is ignored during the Hit animation, while pushing or on a ladder. Once
            // accepted, the cooldown starts and the frame ends, even when only a refusal message
            // was shown, so melee and the cooldown countdown wait a frame.
            if (GlobalVariables.GetPlayer().GetButtonDown("Bow") && TimeBetweenAttack <= 0)
            {
                if (!_animator.GetCurrentAnimatorStateInfo(0).IsName("Hit") && !IsPushing && !IsPlayerOnLadder) {
                    // An arrow is released only with arrows left, out of water and while alive.
                    // The refusal messages check the empty quiver first, so "no arrow !" wins when
                    // the player is also in water.
                    if (ArrowsLeft > 0 && !IsPlayerInWater && _playerMovement.isPlayerAlive) {
                        StartCoroutine(BowAttack());
                        _animator.SetBool(Bow, true);
                    }
                    else if (ArrowsLeft <= 0) {
                        GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "no arrow !",
                            new Color32(235, 28, 45, 255), 8, false);
                    }

                    else if (IsPlayerInWater || !_playerMovement.isPlayerAlive) {
                        GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "cannot do\nthat now !",
                            new Color32(235, 28, 45, 255), 8, false);
                    }
                    TimeBetweenAttack = startTimeBetweenAttack;
                    return;
                }
            }

            // Melee hits land on the same frame as the button press, not on an animation event.
            // The trigger name comes from the stone switch, either "Attack" or "Attack_Firestone".
            if (GlobalVariables.GetPlayer().GetButtonDown("Attack") && TimeBetweenAttack <= 0)
            {
                if (!_animator.GetCurrentAnimatorStateInfo(0).IsName("Hit") && !IsPushing && !IsPlayerOnLadder) {
                    _animator.SetBool(Bow, false);
                    _animator.SetTrigger(attack);
                    var numberOfColliders = Physics2D.OverlapCircleNonAlloc(attackPos.position, attackRange, _enemiesToDamage, whatIsEnnemy);
                    if (numberOfColliders > 0 && _enemiesToDamage != null && _enemiesToDamage.Length != 0)
                    {
                        for(var i = 0; i < numberOfColliders; i++) {
                            if (_enemiesToDamage[i] == null) continue;
                            if (_enemiesToDamage[i].GetComponent<EnnemySystem>().IsDead == false) {
                                _enemiesToDamage[i].GetComponent<EnnemySystem>().TakeDamage(damage);
                                
                                // No hit effect is spawned on objects whose name contains
                                // "Tentacle", but they still take damage and count toward the
                                // stats.
                                if (_enemiesToDamage[i].name.Contains("Tentacle") == false) {
                                    Instantiate(hitEffect, _enemiesToDamage[i].transform.position, Quaternion.identity);
                                }
                                
                                // DamageGiven grows by the full damage for each living enemy hit,
                                // and milestones are checked after each hit, so one swing on three
                                // enemies at 20 adds 60 over three checks.
                                PlayerPrefs.SetInt("DamageGiven", PlayerPrefs.GetInt("DamageGiven", 0) + damage);
                                CheckForDamageGivenRewards();
                            }
                        }
                    }
                    TimeBetweenAttack = startTimeBetweenAttack;
                    return;
                }
            }
            
            // Reached only on frames where no attack returned early.
            if (TimeBetweenAttack > 0) {
                TimeBetweenAttack -= Time.deltaTime;
            }
        }
        /// <summary>
        /// Shield absorbs first and health takes the rest. Tankstone sets the amount to 0 but still
        /// plays the hit flow. Invincibility returns with a message before any stat changes.
        /// Example: shield 30, health 100, damage 50 leaves shield 0 and health 80; damage 20
        /// instead leaves shield 10 and health 100.
        /// </summary>
        public void TakeDamage(int damageAmount) {
            if (_stoneSystem.CurrentStone == "tankstone") {
                damageAmount = 0;
            }

            if (_playerInvincibility) {
                GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "can't take damage !",
                    new Color32(255, 255, 255, 255), 8, false);
                return;
            }

            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Dead") || !_playerMovement.isPlayerAlive) return;

            // DamageTaken records the requested amount, not the part actually lost, so a hit of
            // 500 on 10 health still adds 500.
            PlayerPrefs.SetInt("DamageTaken", PlayerPrefs.GetInt("DamageTaken", 0) + damageAmount);
            
            if (_currentShield >= damageAmount) {
                Instantiate(hitEffect, transform.position, Quaternion.identity);
                GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "-" + damageAmount,
                    new Color32(25, 170, 234, 255), 8, false);
                _currentShield -= damageAmount;
                GlobalVariables.GetHud().ShieldHurt();
            }
            else {
                // Health and shield together reaching exactly zero counts as lethal here; the
                // lethal branch zeroes both pools without a hit effect or HUD hurt animation.
                if (_currentHealth + _currentShield - damageAmount > 0) {
                    Instantiate(hitEffect, transform.position, Quaternion.identity);
                    // A shield that was already empty shows a red number. A partly full shield
                    // shows "no more shield !" and a blue number for the whole amount.
                    if (_currentShield <= 0) {
                        GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "-" + damageAmount,
                            new Color32(255, 44, 57, 255), 8, false);
                    }
                    else {
                        GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "no more shield !",
                            new Color32(233, 24, 148, 255), 8, false);
                        GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "-" + damageAmount,
                            new Color32(109, 221, 233, 255), 8, false);
                    }
                    // Only the part the shield could not absorb comes off health: 50 - 30 = 20 in
                    // the example above.
                    _currentHealth -= damageAmount - _currentShield;
                    _currentShield = 0;
                    GlobalVariables.GetHud().HealthHurt();
                }
                else {
                    // The lethal branch sets no death state itself; it only zeroes both pools and
                    // stops this object's AudioSource.
                    _currentShield = 0;
                    _currentHealth = 0;
                    GetComponent<AudioSource>().Stop();
                }
            }

            // Camera shake, the Hit trigger and the HUD refresh run for every hit that passes the
            // guards, including fully absorbed and lethal ones.
            GlobalVariables.CameraShake(1f);
            _animator.SetTrigger(Hit);
            GlobalVariables.GetHud().HealthUpdate();
            // Only hits above 10 cause knockback, so tankstone hits, which are zeroed, never do.
            if (damageAmount > 10) {
                StartCoroutine(PushBack());
            }
        }

        /// <summary>
        /// Same guards as TakeDamage, but the shield is ignored and health alone takes the amount.
        /// Amounts above 100 show no floating number. A hit that would bring health to 0 or below
        /// sets it to exactly 0 without a hit effect.
        /// </summary>
        public void TakeHealthDamage(int damageAmount) {
            if (_stoneSystem.CurrentStone == "tankstone") {
                damageAmount = 0;
            }
            
            if (_playerInvincibility) {
                GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "can't take damage !",
                    new Color32(255, 255, 255, 255), 8, false);
                return;
            }

            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Dead") || !_playerMovement.isPlayerAlive) return;
            
            // Getting hit cancels a pending bow shot, since BowAttack only fires while the Bow
            // bool is still true.
            _animator.SetBool(Bow, false);
            
            PlayerPrefs.SetInt("DamageTaken", PlayerPrefs.GetInt("DamageTaken", 0) + damageAmount);
            
            if (damageAmount <= 100) {
                GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "-" + damageAmount,
                    new Color32(255, 44, 57, 255), 8, false);
            }

            if (_currentHealth - damageAmount <= 0) {
                _currentHealth = 0;
                GetComponent<AudioSource>().Stop();
            }
            else {
                Instantiate(hitEffect, transform.position, Quaternion.identity);
                _currentHealth -= damageAmount;
                GlobalVariables.GetHud().HealthHurt();
            }

            GlobalVariables.CameraShake(1f);
            GetComponent<Animator>().SetTrigger(Hit);
            GlobalVariables.GetHud().HealthUpdate();
            if (damageAmount > 10) {
                StartCoroutine(PushBack());
            }
        }

        /// <summary>
        /// Heals up to maxHealth. The floating number and TotalHealUsed record only the health
        /// actually gained: at 90 of 100, healing 25 shows +10 and adds 10. Dead players are
        /// ignored.
        /// </summary>
        public void GetHealth(int healthAmount) {
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Dead") || !_playerMovement.isPlayerAlive) return;
            
            if (_currentHealth + healthAmount >= maxHealth) {
                GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "+" + (maxHealth - _currentHealth),
                    new Color32(24, 233, 142, 255), 8, false);
                PlayerPrefs.SetInt("TotalHealUsed", PlayerPrefs.GetInt("TotalHealUsed", 0) + (maxHealth - _currentHealth));
                _currentHealth = maxHealth;
            }
            else {
                GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "+" + healthAmount,
                    new Color32(24, 233, 142, 255), 8, false);
                PlayerPrefs.SetInt("TotalHealUsed", PlayerPrefs.GetInt("TotalHealUsed", 0) + healthAmount);
                _currentHealth += healthAmount;
            }
            
            CheckForHealReward();
            GlobalVariables.GetHud().HealthUpdate();
        }

        /// <summary>
        /// Same clamping as GetHealth, applied to the shield. Shield gains also add to
        /// TotalHealUsed, so they count toward the heal milestones.
        /// </summary>
        public void GetShield(int shieldAmount) {
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Dead") || !_playerMovement.isPlayerAlive) return;
            
            if (_currentShield + shieldAmount >= maxShield) {
                GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "+" + (maxShield - _currentShield),
                    new Color32(190, 115, 239, 255), 8, false);
                PlayerPrefs.SetInt("TotalHealUsed", PlayerPrefs.GetInt("TotalHealUsed", 0) + (maxShield - _currentShield));
                _currentShield = maxShield;
            }
            else {
                GlobalVariables.GetGameManager().ShowNewTextDamage(transform, "+" + shieldAmount,
                    new Color32(190, 115, 239, 255), 8, false);
                PlayerPrefs.SetInt("TotalHealUsed", PlayerPrefs.GetInt("TotalHealUsed", 0) + shieldAmount);
                _currentShield += shieldAmount;
            }

            CheckForHealReward();
            GlobalVariables.GetHud().ShieldUpdate();
        }

        public int WhatIsCurrentHealth() {
            return _currentHealth;
        }

        public int WhatIsCurrentShield() {
            return _currentShield;
        }

        /// <summary>
        /// After 0.3 s it waits frame by frame for as long as Rewired reports a short press on Bow.
        /// It fires only if the Bow bool is still set, so a dash or a health hit in between cancels
        /// the shot without using an arrow. The 0.1 unit nudge along the sign of the X scale
        /// happens either way.
        /// </summary>
        private IEnumerator BowAttack() {
            yield return new WaitForSeconds(0.3f);
            while (GlobalVariables.GetPlayer().GetButtonShortPress("Bow"))
            {
                yield return null;
            }
            if (_animator.GetBool(Bow)) {
                ArrowsLeft--;
                GlobalVariables.GetHud().currentArrowsText.text ="  x" + ArrowsLeft;
                GlobalVariables.GetHud().currentArrowsText.gameObject.GetComponent<Animator>().SetTrigger(Change);
                Instantiate(arrow, bowSpawn.position, Quaternion.identity);
            }
            var transformToPush = transform.position;
            transformToPush = new Vector3(transformToPush.x + 0.1f * Mathf.Sign(transform.localScale.x), transformToPush.y, transformToPush.z);
            transform.position = transformToPush;
            _animator.SetBool(Bow, false);
        }

        /// <summary>
        /// True enables the hold-to-zoom branch in Update; false makes View presses show the
        /// throttled refusal message instead.
        /// </summary>
        public void ChangeViewCapacity(bool value) {
            _canChangeView = value;
        }

        /// <summary>
        /// Poison does not stack: a call made while a poison is running is ignored, and the blood
        /// effect is spawned only when the poison starts.
        /// </summary>
        public void AddPoison(float duration, int damage, GameObject bloodEffect) {
            if (_isPoison) return;
            Instantiate(bloodEffect,transform.position, Quaternion.identity);
            StartCoroutine(Poison(duration, damage));
        }

        /// <summary>
        /// The first tick lands right away, then one every 2 s while the timer stays at 0 or above;
        /// 5 s of poison gives ticks near 0, 2 and 4 s. Each tick goes through TakeDamage, so
        /// shield, tankstone, invincibility and knockback above 10 damage all apply.
        /// </summary>
        private IEnumerator Poison(float duration, int damage) {
            _isPoison = true;
            var timer = duration;
            var cooldown = 0f;
            while (timer >= 0) {
                if (cooldown <= 0) {
                    GlobalVariables.GetHud().healthbar.GetComponent<Animator>().SetTrigger(Poison1);
                    TakeDamage(damage);
                    cooldown = 2f;
                }

                cooldown -= Time.deltaTime;
                timer -= Time.deltaTime;
                yield return null;
            }

            _isPoison = false;
        }

        /// <summary>
        /// The else-if chain grants at most one milestone per call, the lowest one not yet earned.
        /// If TotalHealUsed jumps from 0 to 600, this call grants only the first tier and the next
        /// call grants the 500 tier. Each tier's flag key keeps it from being granted twice.
        /// </summary>
        private void CheckForHealReward() {
            if (PlayerPrefs.GetInt("TotalHealUsed_1", 0) == 0 && PlayerPrefs.GetInt("TotalHealUsed", 0) > 0) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("medic", "heal yourself");
                GlobalVariables.GetXpSystem().NewXpMessage(10, "local quest completed");
                PlayerPrefs.SetInt("TotalHealUsed_1", 1);
            }
            else if (PlayerPrefs.GetInt("TotalHealUsed_2", 0) == 0 && PlayerPrefs.GetInt("TotalHealUsed", 0) >= 500) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("travelling hospital", "gain 500 heal points");
                GlobalVariables.GetXpSystem().NewXpMessage(50, "local quest completed");
                PlayerPrefs.SetInt("TotalHealUsed_2", 1);
            }
            else if (PlayerPrefs.GetInt("TotalHealUsed_3", 0) == 0 && PlayerPrefs.GetInt("TotalHealUsed", 0) >= 1000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("ambulance driver", "gain 1000 heal points");
                GlobalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("TotalHealUsed_3", 1);
            }
            else if (PlayerPrefs.GetInt("TotalHealUsed_4", 0) == 0 && PlayerPrefs.GetInt("TotalHealUsed", 0) >= 2500) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("heal hunter", "gain 2500 heal points");
                GlobalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("TotalHealUsed_4", 1);
            }
            else if (PlayerPrefs.GetInt("TotalHealUsed_5", 0) == 0 && PlayerPrefs.GetInt("TotalHealUsed", 0) >= 5000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("pro healer", "gain 5000 heal points");
                GlobalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("TotalHealUsed_5", 1);
            }
            else if (PlayerPrefs.GetInt("TotalHealUsed_6", 0) == 0 && PlayerPrefs.GetInt("TotalHealUsed", 0) >= 10000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("never stop healing", "gain 10000 heal points");
                GlobalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("TotalHealUsed_6", 1);
            }
            else if (PlayerPrefs.GetInt("TotalHealUsed_7", 0) == 0 && PlayerPrefs.GetInt("TotalHealUsed", 0) >= 25000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("invincible", "gain 25000 heal points");
                GlobalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("TotalHealUsed_7", 1);
            }
            else if (PlayerPrefs.GetInt("TotalHealUsed_8", 0) == 0 && PlayerPrefs.GetInt("TotalHealUsed", 0) >= 50000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("healing god", "gain 50000 heal points");
                GlobalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("TotalHealUsed_8", 1);
            }
        }
        
        /// <summary>
        /// Same one-milestone-per-call rule for DamageGiven. At 20 damage per hit, the first tier
        /// at 100 arrives on the fifth hit; later tiers follow on later hits even if the total has
        /// already passed them.
        /// </summary>
        private void CheckForDamageGivenRewards() {
            if (PlayerPrefs.GetInt("DamageGiven_1", 0) == 0 && PlayerPrefs.GetInt("DamageGiven", 0) >= 100) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("defend yourself", "deal 100 damages to enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(10, "inflict quest completed");
                PlayerPrefs.SetInt("DamageGiven_1", 1);
            }
            else if (PlayerPrefs.GetInt("DamageGiven_2", 0) == 0 && PlayerPrefs.GetInt("DamageGiven", 0) >= 1000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("pro player", "deal 1000 damages to enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("DamageGiven_2", 1);
            }
            else if (PlayerPrefs.GetInt("DamageGiven_3", 0) == 0 && PlayerPrefs.GetInt("DamageGiven", 0) >= 5000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("don't touch me", "deal 5000 damages to enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("DamageGiven_3", 1);
            }
            else if (PlayerPrefs.GetInt("DamageGiven_4", 0) == 0 && PlayerPrefs.GetInt("DamageGiven", 0) >= 10000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("respect me", "deal 10000 damages to enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("DamageGiven_4", 1);
            }
            else if (PlayerPrefs.GetInt("DamageGiven_5", 0) == 0 && PlayerPrefs.GetInt("DamageGiven", 0) >= 50000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("never too much", "deal 50000 damages to enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("DamageGiven_5", 1);
            }
            else if (PlayerPrefs.GetInt("DamageGiven_6", 0) == 0 && PlayerPrefs.GetInt("DamageGiven", 0) >= 100000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("headshot", "deal 100000 damages to enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("DamageGiven_6", 1);
            }
            else if (PlayerPrefs.GetInt("DamageGiven_7", 0) == 0 && PlayerPrefs.GetInt("DamageGiven", 0) >= 500000) {
                GlobalVariables.GetGameManager().CompletedLocalQuest("monsters' bff", "deal 500000 damages to enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("DamageGiven_7", 1);
            }
        }

        /// <summary>
        /// Public entry point that starts the grab and throw coroutine.
        /// </summary>
        public void Grabbed() {
            StartCoroutine(Grab());
        }

        /// <summary>
        /// Throws the player upward and toward the side of its current horizontal velocity;
        /// Mathf.Sign treats 0 as positive. For 1.7 s input is blocked, gravityScale is set to 0
        /// and isPlayerAlive is false, which also makes the damage and heal methods ignore calls.
        /// Afterwards gravity is set back to 4 and control returns.
        /// </summary>
        private IEnumerator Grab() {
            var side = Mathf.Sign(_rigidbody2D.velocity.x);
            IsGrabbed = true;
            _rigidbody2D.velocity = Vector2.zero;
            _rigidbody2D.AddForce(new Vector2(side * 1000, 1500), ForceMode2D.Force);
            _playerScript.CanPlay = false;
            _rigidbody2D.gravityScale = 0;
            _playerMovement.isPlayerAlive = false;
            _animator.SetBool(Thrown, true);
            yield return new WaitForSeconds(1.7f);
            _rigidbody2D.gravityScale = 4;
            _animator.SetBool(Thrown, false);
            _playerScript.CanPlay = true;
            _playerMovement.isPlayerAlive = true;
            IsGrabbed = false;
        }

        /// <summary>
        /// Pushes the player opposite to the sign of its X scale with 1500 force units, then blocks
        /// input for 0.5 s. During that time isPlayerAlive is false, so further damage and healing
        /// are ignored until it ends.
        /// </summary>
        private IEnumerator PushBack() {
            var side = Mathf.Sign(-transform.localScale.x);
            _rigidbody2D.AddForce(new Vector2(side * 1500, 0), ForceMode2D.Force);
            _playerScript.CanPlay = false;
            _rigidbody2D.gravityScale = 0;
            _playerMovement.isPlayerAlive = false;
            yield return new WaitForSeconds(0.5f);
            _rigidbody2D.gravityScale = 4;
            _playerScript.CanPlay = true;
            _playerMovement.isPlayerAlive = true;
        }
    }
}
