/*
 * Tracks an enemy's health and turns incoming damage into floating text, light dimming, blood
 * effects, stun windows and death. TakeDamage is the entry point: it may start StunCooldown, and
 * on a lethal hit it starts Dead. Dead awards XP once, bumps the persistent kill counters and
 * chains into CheckForReward, which grants at most one kill quest per death. Per-enemy behaviour
 * is chosen by substring tests on both the GameObject name and ennemyName, and by which AI
 * components are attached. Update throttles the animator by distance to the player and restores
 * the lights that a hit dimmed.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Sprites._Frosty.Final_boss;
using Sprites._Jungle._Boss;
using Sprites._Jungle._Ennemies.Chasseresse;
using Sprites._Water.Boss;
using Sprites.Ennemies.Giant_Worm;
using Sprites.Ennemies.Running_Blade;
using Sprites.Ennemies.Wuhan;
using Sprites.Ennemies.Worm;

namespace Sprites.Ennemies
{
    public class EnnemySystem : MonoBehaviour
    {
        /// <summary>
        /// Found in Awake; Update does nothing while it or the player object is missing.
        /// </summary>
        internal GlobalVariables GlobalVariables;

        [Header("Name")] public string ennemyName = "Ennemy";

        [Header("Health")] public int maxHealth;
        private int _currentHealth;

        public GameObject bloodEffect;

        /// <summary>
        /// Filled once in Awake, so lights added as children later have no stored intensity to
        /// restore.
        /// </summary>
        private readonly Dictionary<Light2D, float> _oldLightIntensity = new Dictionary<Light2D, float>();
        /// <summary>
        /// Ensures the persistent global kill counter is incremented only once per enemy.
        /// </summary>
        private bool _alreadyDead;

        private Light2D[] _light2Ds;
        private float _distanceToPlayer;

        private Animator _animator;
        private AudioSource _audioSource;

        private static readonly int Hit = Animator.StringToHash("Hit");
        private static readonly int Dead1 = Animator.StringToHash("Dead");

        /// <summary>
        /// IsProtecting turns any hit into a "!" marker with no damage. IsDead is set by a lethal
        /// hit and stops Update from restoring lights.
        /// </summary>
        internal bool IsProtecting, IsDead;

        /// <summary>
        /// False during a StunCooldown window; while false, TakeDamage ignores hits entirely.
        /// </summary>
        private bool _canAttack;

        /// <summary>
        /// Seconds until another "?" marker may appear; Update counts it down.
        /// </summary>
        private float _stunTextCooldown;

        /// <summary>
        /// Makes Dead's body run at most once, even if several lethal hits start it again.
        /// </summary>
        private bool _xpGiven;

        private AIPath _aiPath;

        private void Awake()
        {
            _aiPath = GetComponent<AIPath>();

            GlobalVariables = FindObjectOfType<GlobalVariables>();

            // Every child Light2D is dimmed on a hit and restored in Update to its stored
            // intensity.
            _light2Ds = gameObject.GetComponentsInChildren<Light2D>();
            _animator = GetComponent<Animator>();
            _audioSource = GetComponent<AudioSource>();

            foreach (var light2D in _light2Ds)
            {
                _oldLightIntensity[light2D] = light2D.intensity;
            }

            _currentHealth = maxHealth;
            _stunTextCooldown = 0;
            _canAttack = true;
            IsProtecting = false;
        }

        private void Update()
        {
            if (GlobalVariables == null || GlobalVariables.GetPlayerGameObject() == null)
            {
                return;
            }

            _distanceToPlayer = Vector3.Distance((Vector2) transform.position, (Vector2) GlobalVariables.GetPlayerGameObject().transform.position);
            // Beyond 150 units the animator is frozen at speed 0. Back in range, any speed below
            // 0.1 is reset to 1.
            if (_distanceToPlayer > 150)
            {
                _animator.speed = 0;
            }
            else if (_animator.speed < 0.1)
            {
                _animator.speed = 1;
            }

            if (_stunTextCooldown > 0)
            {
                _stunTextCooldown -= Time.deltaTime;
            }

            // Pathfinding movement stops while a Hit-tagged state plays, or a Dead-tagged state
            // unless the name contains "Harpie" or "Hirsken". canMove is never set back to true
            // here.
            if ((_animator.GetCurrentAnimatorStateInfo(0).IsTag("Hit") && _aiPath != null) || (_animator.GetCurrentAnimatorStateInfo(0).IsTag("Dead") && !name.Contains("Harpie") && !name.Contains("Hirsken") && _aiPath != null))
            {
                _aiPath.canMove = false;
            }

            // Once the current state has played past one full cycle (normalizedTime above 1),
            // every cached light returns to its stored intensity. Dead enemies and final-boss
            // objects keep their current intensities.
            if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1 && !IsDead && !GetComponent<FinalBossScript>())
            {
                foreach (var light2D in _light2Ds)
                {
                    light2D.intensity = _oldLightIntensity[light2D];
                }
            }
        }

        /// <summary>
        /// True when the straight line to the player crosses no Foreground collider. Unlike Update,
        /// it does not check for a missing player.
        /// </summary>
        internal bool PlayerInSight()
        {
            return !Physics2D.Linecast(transform.position,
                GlobalVariables.GetPlayerGameObject().transform.position,
                LayerMask.GetMask("Foreground")).collider;
        }

        /// <summary>
        /// Sets health with no clamp and no death check. After SetHealth(0), the next accepted hit
        /// is lethal even for 0 damage, because 0 &gt;= 0.
        /// </summary>
        public void SetHealth(int value)
        {
            _currentHealth = value;
        }

        public void TakeDamage(int damageAmount)
        {
            if (!_canAttack)
            {
                return;
            }

            // A temporary anchor 1.5 units above the enemy for the floating text, destroyed after
            // half a second.
            var newRef = new GameObject();
            newRef.transform.position = new Vector3(transform.position.x, transform.position.y + 1.5f, 0);
            Destroy(newRef, 0.5f);

            if (IsProtecting)
            {
                GlobalVariables.GetGameManager().ShowNewTextDamage(newRef.transform, "!", new Color32(239, 48, 66, 255),
                    8, false);
                return;
            }
            else
            {
                // Boss-like targets start a stun window after this hit. The current hit still
                // lands, but later ones are ignored for 1 s (2 s for "[BOSS]"). The Giant Worm
                // also starts its UpDash.
                if (name.Contains("Jungle Boss"))
                {
                    StartCoroutine(StunCooldown(1));
                }
                else if (name.Contains("Final Boss"))
                {
                    StartCoroutine(StunCooldown(1));
                }
                else if (name.Contains("[BOSS]"))
                {
                    StartCoroutine(StunCooldown(2));
                }
                else if (ennemyName.Contains("Giant Worm"))
                {
                    StartCoroutine(GetComponent<GiantWormIa>().UpDash());
                    StartCoroutine(StunCooldown(1));
                }
                else if (ennemyName.Contains("Huntress") && GetComponent<ChasseresseIaScript>().IsAttacking)
                {
                    return;
                }
            }

            if (damageAmount > 0)
            {
                GlobalVariables.GetGameManager().ShowNewTextDamage(newRef.transform, "-" + damageAmount,
                    new Color32(239, 48, 66, 255), 8, false);

                foreach (var light2D in _light2Ds)
                {
                    // Only lights at or below 0.5 are dropped to 0.1. Brighter lights keep their
                    // intensity.
                    if (light2D.intensity <= 0.5f)
                    {
                        light2D.intensity = 0.1f;
                    }
                }

                if (bloodEffect != null)
                {
                    if (name.Contains("Tentacle"))
                    {
                        // Each hit negates the x scale of the referenced bloodEffect object
                        // itself, so successive spawns alternate their facing. Tentacles spawn it
                        // 4 units below and the final boss 3 units above.
                        var scale = bloodEffect.transform.localScale;
                        scale = new Vector3(-scale.x, scale.y, scale.z);
                        bloodEffect.transform.localScale = scale;
                        Instantiate(bloodEffect, new Vector3(transform.position.x, transform.position.y - 4, 0),
                            Quaternion.identity);
                    }
                    else if (GetComponent<FinalBossScript>() != null)
                    {
                        var scale = bloodEffect.transform.localScale;
                        scale = new Vector3(-scale.x, scale.y, scale.z);
                        bloodEffect.transform.localScale = scale;
                        Instantiate(bloodEffect, new Vector3(transform.position.x, transform.position.y + 3, 0),
                            Quaternion.identity);
                    }
                    else
                    {
                        var scale = bloodEffect.transform.localScale;
                        scale = new Vector3(-scale.x, scale.y, scale.z);
                        bloodEffect.transform.localScale = scale;
                        Instantiate(bloodEffect, transform.position, Quaternion.identity);
                    }
                }
            }
            else
            {
                // A zero or negative hit shows a grey "?" at most once per second, timed by
                // _stunTextCooldown.
                if (_stunTextCooldown <= 0)
                {
                    GlobalVariables.GetGameManager().ShowNewTextDamage(newRef.transform, "?",
                        new Color32(106, 104, 107, 255),
                        16, false);

                    _stunTextCooldown = 1f;
                }
            }

            // The death test compares against remaining health: with 10 health, a 10-damage hit
            // kills, while 9 leaves 1. A lethal hit skips the Hit trigger and the subtraction.
            if (damageAmount >= _currentHealth)
            {
                if (ennemyName.Contains("Robit"))
                {
                    Destroy(transform.GetChild(0).gameObject, 0f);
                }

                // The coroutine runs synchronously up to its first yield, so XP and die events
                // fire before IsDead becomes true.
                StartCoroutine(Dead());
                IsDead = true;
                _currentHealth = 0;

                // The Giant Worm is matched by ennemyName before the broader name test for "Worm",
                // so its extra segments are removed here rather than WormIa's.
                if (ennemyName.Contains("Giant Worm"))
                {
                    Destroy(GetComponent<GiantWormIa>().body1, 0f);
                    Destroy(GetComponent<GiantWormIa>().body2, 0f);
                    Destroy(GetComponent<GiantWormIa>().body3, 0f);
                    Destroy(GetComponent<GiantWormIa>().rear, 0f);
                }
                else if (name.Contains("Worm"))
                {
                    Destroy(GetComponent<WormIa>().body, 0f);
                    Destroy(GetComponent<WormIa>().rear, 0f);
                }

                return;
            }

            if (name.Contains("Wuhan"))
            {
                StartCoroutine(GetComponent<WuhanIa>().AttackCoolDown());
            }

            if (!name.Contains("Tentacle"))
            {
                _animator.SetTrigger(Hit);
            }

            // With a negative damageAmount this subtraction raises health.
            _currentHealth -= damageAmount;
        }

        /// <summary>
        /// Overlapping windows are not merged: the first one to finish sets _canAttack back to
        /// true.
        /// </summary>
        private IEnumerator StunCooldown(float time)
        {
            _canAttack = false;
            yield return new WaitForSeconds(time);
            _canAttack = true;
        }

        public int WhatIsCurrentHealth()
        {
            return _currentHealth;
        }

        /// <summary>
        /// Runs when a hit is lethal. Boss variants invoke their die events and give 1000 or 800
        /// XP, and ordinary enemies give 35.
        /// </summary>
        private IEnumerator Dead()
        {
            if (_xpGiven)
            {
                yield break;
            }

            _xpGiven = true;
            if (ennemyName.Contains("Giant Worm"))
            {
                GetComponent<GiantWormIa>().dieEvent.Invoke();
                GlobalVariables.GetXpSystem().NewXpMessage(1000, ennemyName + " defeated");
            } else if (ennemyName.Contains("Jungle Boss"))
            {
                GetComponent<JungleBossIa>().dieEvent.Invoke();
                GlobalVariables.GetXpSystem().NewXpMessage(1000, ennemyName + " defeated");
            }

            else if (name.Contains("Water Boss"))
            {
                GetComponent<WaterBossScript>().dieEvent.Invoke();
                GlobalVariables.GetXpSystem().NewXpMessage(1000, ennemyName + " defeated");
            }
            else if (name.Contains("[BOSS]") || (name.Contains("Final")))
            {
                if (GetComponent<RunningBladeIa>() && GetComponent<RunningBladeIa>().isBoss)
                {
                    GetComponent<RunningBladeIa>().onBossDie.Invoke();
                    GlobalVariables.GetXpSystem().NewXpMessage(800, ennemyName + " defeated");
                }
            }
            else
            {
                GlobalVariables.GetXpSystem().NewXpMessage(35, ennemyName + " killed");
            }

            if (!name.Contains("Final"))
            {
                _animator.SetTrigger(Dead1);
            }

            // The persistent "EnnemiesKilled" total is raised once, after the 1.5 s pause.
            yield return new WaitForSeconds(1.5f);
            if (!_alreadyDead)
            {
                PlayerPrefs.SetInt("EnnemiesKilled", PlayerPrefs.GetInt("EnnemiesKilled", 0) + 1);
            }

            _alreadyDead = true;
            // This call comes after the total is incremented, so a first kill sees a count above 0
            // and can earn "the beginning".
            CheckForReward();

            // A Carnivore is scheduled for removal in 1.4 s while the rest of the routine keeps
            // running.
            if (name.Contains("Carnivore"))
            {
                Destroy(gameObject, 1.4f);
            }

            // Teardown waits until the death sound has finished, except for the final boss.
            while (_audioSource.isPlaying && !name.Contains("Final"))
            {
                yield return null;
            }

            if (name.Contains("Harpie") || name.Contains("Scale bird") || name.Contains("Hirsken"))
            {
                Destroy(gameObject, 2f);
            } else if (name.Contains("Robit"))
            {
                Destroy(gameObject, 2f);
            }
            else if (ennemyName.Contains("Giant Worm"))
            {
                // Destroy takes effect at the end of the frame, so GetComponent still reaches the
                // worm script on the next line to remove its parent 0.1 s later.
                Destroy(gameObject, 0f);
                Destroy(GetComponent<GiantWormIa>().parent, 0.1f);
            }
            else if (name.Contains("Worm"))
            {
                Destroy(gameObject, 0f);
                Destroy(GetComponent<WormIa>().parent, 0.1f);
            }
            else if (name.Contains("Water Boss"))
            {
                Destroy(gameObject, 30f);
            }
            else if (name.Contains("Final"))
            {
                // The final boss is not destroyed here; its end cinematic starts instead.
                GetComponent<FinalBossScript>().StartEndCinematic();
            }
            else
            {
                Destroy(gameObject, 0f);
            }
        }

        /// <summary>
        /// Raises this enemy type's persistent kill count, then walks one else-if chain. Per-type
        /// quests come first (10, 20, 40, 60, 100 kills, flagged by suffixes 1 to 5), then global
        /// ones. Only the first unclaimed quest whose threshold is met is granted per death.
        /// Example: if a type reaches 10 kills on the player's first kill overall, "fan" is granted
        /// now and "the beginning" waits for a later death with no per-type quest pending.
        /// </summary>
        private void CheckForReward()
        {
            PlayerPrefs.SetInt("EnnemiesKilled_" + ennemyName,
                PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName, 0) + 1);

            if (PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName + "1", 0) == 0 &&
                PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName, 0) >= 10)
            {
                GlobalVariables.GetGameManager().CompletedLocalQuest(ennemyName + " fan", "kill 10 " + ennemyName);
                GlobalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_" + ennemyName + "1", 1);
            }
            else if (PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName + "2", 0) == 0 &&
                     PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName, 0) >= 20)
            {
                GlobalVariables.GetGameManager().CompletedLocalQuest(ennemyName + " addict", "kill 20 " + ennemyName);
                GlobalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_" + ennemyName + "2", 1);
            }
            else if (PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName + "3", 0) == 0 &&
                     PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName, 0) >= 40)
            {
                GlobalVariables.GetGameManager().CompletedLocalQuest(ennemyName + " killer", "kill 40 " + ennemyName);
                GlobalVariables.GetXpSystem().NewXpMessage(150, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_" + ennemyName + "3", 1);
            }
            else if (PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName + "4", 0) == 0 &&
                     PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName, 0) >= 60)
            {
                GlobalVariables.GetGameManager().CompletedLocalQuest(ennemyName + " hunter", "kill 60 " + ennemyName);
                GlobalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_" + ennemyName + "4", 1);
            }
            else if (PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName + "5", 0) == 0 &&
                     PlayerPrefs.GetInt("EnnemiesKilled_" + ennemyName, 0) >= 100)
            {
                GlobalVariables.GetGameManager().CompletedLocalQuest(ennemyName + " collector", "kill 100 " + ennemyName);
                GlobalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_" + ennemyName + "5", 1);
            }

            else if (PlayerPrefs.GetInt("EnnemiesKilled_1", 0) == 0 && PlayerPrefs.GetInt("EnnemiesKilled", 0) > 0)
            {
                GlobalVariables.GetGameManager()
                    .CompletedLocalQuest("the beginning", "kill your first enemy");
                GlobalVariables.GetXpSystem().NewXpMessage(50, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_1", 1);
            }
            else if (PlayerPrefs.GetInt("EnnemiesKilled_2", 0) == 0 && PlayerPrefs.GetInt("EnnemiesKilled", 0) >= 50)
            {
                GlobalVariables.GetGameManager().CompletedLocalQuest("friends forever", "kill 50 enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_2", 1);
            }
            else if (PlayerPrefs.GetInt("EnnemiesKilled_3", 0) == 0 && PlayerPrefs.GetInt("EnnemiesKilled", 0) >= 100)
            {
                GlobalVariables.GetGameManager()
                    .CompletedLocalQuest("never gonna give them up", "kill 100 enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(150, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_3", 1);
            }
            else if (PlayerPrefs.GetInt("EnnemiesKilled_4", 0) == 0 && PlayerPrefs.GetInt("EnnemiesKilled", 0) >= 200)
            {
                GlobalVariables.GetGameManager()
                    .CompletedLocalQuest("never gonna let them down", "kill 200 enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_4", 1);
            }
            else if (PlayerPrefs.GetInt("EnnemiesKilled_5", 0) == 0 && PlayerPrefs.GetInt("EnnemiesKilled", 0) >= 300)
            {
                GlobalVariables.GetGameManager()
                    .CompletedLocalQuest("never gonna run around", "kill 300 enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_5", 1);
            }
            else if (PlayerPrefs.GetInt("EnnemiesKilled_6", 0) == 0 && PlayerPrefs.GetInt("EnnemiesKilled", 0) >= 400)
            {
                GlobalVariables.GetGameManager()
                    .CompletedLocalQuest("...and desert them", "kill 400 enemies");
                GlobalVariables.GetXpSystem().NewXpMessage(300, "local quest completed");

                PlayerPrefs.SetInt("EnnemiesKilled_6", 1);
            }
        }
    }
}
