/*
 * Drives the player in the first level through EngineHost and checks movement, combat, the bow,
 * damage, pickups, poison and the camera against fixed numbers. Each fact seeds PlayerPrefs, calls
 * Play to load the level and let it settle, and may add enemies or pickups built inside
 * EngineHost.Build. Time only moves through EngineHost.Wait and EngineHost.Step, so every
 * assertion reads state after a known amount of simulated time or frames. Popups, Count and the
 * named Find read the live scene by object name, so they see every match present when called,
 * including objects left by earlier steps of the same fact.
 */
using System.Linq;
using Cinemachine;
using Example;
using Sprites.Ennemies;
using Sprites.Items.Health;
using Sprites.Items.Shield;
using Sprites._Main_character.Bow.Arrow;
using Sprites._Main_character.Controller_scripts.Scripts.Player;
using Sprites._Main_character.Scripts;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Load, FindObject and the unnamed Find&lt;T&gt;() are called unqualified, so they come from
    /// GameTest; the helpers below add scene builders and lookups on top of them.
    /// </summary>
    public class PlayerTests : GameTest
    {
        /// <summary>Continues a saved game in the first level and waits until the player has control.</summary>
        private static PlayerSystem Play(float settle = 2.5f)
        {
            // PlayerY is seeded at 1, the same height at which Enemy places slimes and to which
            // the jump fact expects the player to land.
            PlayerPrefs.SetInt("hasGame", 1);
            PlayerPrefs.SetFloat("PlayerY", 1);
            Load("0 - Beginning");
            // The default 2.5 s settle outlasts the 2 s overview measured in the first fact, so
            // callers get a player who can already move; that fact passes 0 to watch the overview
            // itself.
            EngineHost.Wait(settle);
            return Find<PlayerSystem>();
        }

        /// <summary>
        /// Builds a bare slime at (x, 1) with a trigger collider, the Ennemy tag and layer, and 100
        /// maximum health.
        /// </summary>
        private static EnnemySystem Enemy(float x)
        {
            // Captured by the lambda so the component made inside Build can be returned after
            // Build comes back.
            EnnemySystem enemy = null;
            EngineHost.Build(() =>
            {
                var go = SceneBuilders.Make("Slime", null, typeof(BoxCollider2D), typeof(Animator), typeof(AudioSource),
                    typeof(EnnemySystem));
                go.tag = "Ennemy";
                go.layer = LayerMask.NameToLayer("Ennemy");
                go.transform.position = new Vector3(x, 1, 0);
                go.GetComponent<BoxCollider2D>().isTrigger = true;
                enemy = go.GetComponent<EnnemySystem>();
                // 100 gives the round numbers asserted later: a plain hit of 20 leaves 80, a
                // firestone hit of 40 leaves 60, an arrow of 30 leaves 70.
                enemy.maxHealth = 100;
            });
            return enemy;
        }

        /// <summary>
        /// Damage popups linger, so a popup from an earlier step is still in this array; facts use
        /// Contains except where only one popup can exist.
        /// </summary>
        private static string[] Popups() => Object.FindObjectsOfType<TextMeshPro>()
            .Where(t => t.name == "Damage Text(Clone)").Select(t => t.text).ToArray();

        /// <summary>
        /// FindObjectsOfType skips inactive objects, so a disabled clone is not counted.
        /// </summary>
        private static int Count(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

        // P1: the overview hides the HUD for 2 s, then play time counts and rewards come one per check.
        [Fact]
        public void LevelStartShowsOverviewThenCountsPlayTimeAndRewards()
        {
            // TimePlayed is stored in seconds; 2.5 h and 10 deaths are the saved totals the
            // level-start reward checks read.
            PlayerPrefs.SetFloat("TimePlayed", 2.5f * 3600);
            PlayerPrefs.SetInt("DeathCount", 10);
            // Settle 0 returns right after loading, while the overview is still up.
            Play(0);
            var script = Find<PlayerScript>();
            var hud = Find<GlobalVariables>().GetGui();
            Assert.False(hud.activeSelf);
            Assert.True(script.overviewScreen.activeSelf);
            // At 1.9 s the 2 s overview is still running; 0.4 s more crosses it.
            EngineHost.Wait(1.9f);
            Assert.False(script.CanPlay);

            EngineHost.Wait(0.4f);
            Assert.True(script.CanPlay);
            Assert.True(hud.activeSelf);
            Assert.False(script.overviewScreen.activeSelf);
            // For a count of 10 only the first death reward is set; the 50 XP is read after the
            // level-start checks, and the later 150 shows the first time reward adds 100.
            Assert.Equal(1, PlayerPrefs.GetInt("DeathCount_1"));
            Assert.Equal(0, PlayerPrefs.GetInt("DeathCount_2"));
            Assert.Equal(50, Find<PlayerSystem>().CurrentXp);

            // The timer reads 3 after three seconds of control, not the 5.3 s since loading, so it
            // counts from when control was given.
            EngineHost.Wait(3);
            Assert.Equal("time: 3", Find<TextMeshProUGUI>("Time Text").text);
            Assert.Equal(0, PlayerPrefs.GetInt("TimePlayed_1"));
            // 0.1 h later (the saved total moves on): one check, the lowest reward only.
            PlayerPrefs.SetFloat("TimePlayed", 2.61f * 3600);
            // Two frames give the reward check a chance to run: TimePlayed_1 turns 1 and XP goes
            // from 50 to 150.
            EngineHost.Step(2);
            Assert.Equal(1, PlayerPrefs.GetInt("TimePlayed_1"));
            Assert.Equal(0, PlayerPrefs.GetInt("TimePlayed_2"));
            Assert.Equal(150, Find<PlayerSystem>().CurrentXp);

            // While paused, the saved TimePlayed holds still for a full second, so play time does
            // not build up during the pause.
            EngineHost.PressAction("Pause");
            EngineHost.Step();
            var played = PlayerPrefs.GetFloat("TimePlayed");
            EngineHost.Wait(1);
            Assert.Equal(played, PlayerPrefs.GetFloat("TimePlayed"));
        }

        // P2: the player runs at 8.6 u/s, jumps, jumps once more in the air, dashes at 100 u/s; hazards shove him through Move.
        [Fact]
        public void PlayerRunsJumpsDoubleJumpsAndDashes()
        {
            var player = Play();
            var body = player.GetComponent<Rigidbody2D>();
            var controller = player.GetComponent<CharacterController2D>();
            var animator = player.GetComponent<Animator>();
            // A held axis of 1 reaches 8.6 u/s within a second; the position range leaves room for
            // the time spent speeding up.
            EngineHost.SetAxis("Horizontal Move", 1);
            EngineHost.Wait(1);
            Assert.Equal(8.6f, body.velocity.x, 1);
            Assert.InRange(player.transform.position.x, 6, 8.6);
            EngineHost.SetAxis("Horizontal Move", 0);
            EngineHost.Wait(1);
            Assert.Equal(0, body.velocity.x, 1);

            // Each press is followed by Step(2) before velocity is read, so the input is taken and
            // the force applied.
            EngineHost.PressAction("Jump");
            EngineHost.Step(2);
            Assert.InRange(body.velocity.y, 18, 20);
            Assert.True(animator.GetBool("IsJumping"));
            EngineHost.Wait(0.3f);
            // A second press 0.3 s later, still in the air, repeats the full jump speed and spends
            // canDoubleJump.
            EngineHost.PressAction("Jump");
            EngineHost.Step(2);
            Assert.InRange(body.velocity.y, 18, 20);
            Assert.False(controller.canDoubleJump);
            EngineHost.Wait(0.3f);
            // A third press in the air adds nothing: vertical speed stays between 0 and 10, so
            // only one extra jump is allowed before landing.
            EngineHost.PressAction("Jump");
            EngineHost.Step(2);
            Assert.InRange(body.velocity.y, 0, 10);
            // Two seconds bring the player back to y 1, to two decimals, which restores
            // canDoubleJump and clears IsJumping.
            EngineHost.Wait(2);
            Assert.Equal(1, player.transform.position.y, 2);
            Assert.True(controller.canDoubleJump);
            Assert.False(animator.GetBool("IsJumping"));

            // The dash is measured from here: 100 u/s two frames in, zero after 0.2 s, and 9 to 12
            // units covered, about 100 u/s over a tenth of a second.
            var x = player.transform.position.x;
            EngineHost.PressAction("Dash");
            EngineHost.Step(2);
            Assert.True(animator.GetBool("IsDashing"));
            Assert.Equal(100, body.velocity.x);
            EngineHost.Wait(0.2f);
            Assert.False(animator.GetBool("IsDashing"));
            Assert.Equal(0, body.velocity.x);
            Assert.InRange(player.transform.position.x - x, 9, 12);

            // Move is called outside the input path; with -10 and the second argument true, x
            // speed becomes exactly -20, and one frame later y speed is above 15.
            controller.Move(-10, true, false);
            Assert.Equal(-20, body.velocity.x);
            EngineHost.Step();
            Assert.True(body.velocity.y > 15);
        }

        // P2: PlayerSystem sets land and water physics each frame; the speedstone doubles the run; no control, no damage or bow.
        [Fact]
        public void PlayerPhysicsFollowWaterStoneAndControl()
        {
            // One arrow is seeded so the later Bow press fails for lack of control, not lack of
            // arrows, giving the cannot do that now popup.
            PlayerPrefs.SetInt("arrows", 1);
            var player = Play();
            var movement = player.GetComponent<PlayerMovement>();
            var controller = player.GetComponent<CharacterController2D>();
            var body = player.GetComponent<Rigidbody2D>();
            // Values are read one step after the flag changes: water gives run 33, jump 600, dash
            // 4.2 and gravity 3.7, against 43, 1000, 10 and 4 on land.
            player.IsPlayerInWater = true;
            EngineHost.Step();
            Assert.Equal((33f, 600f, 4.2f, 3.7f), (movement.runSpeed, controller.m_JumpForce, controller.mDashForce, body.gravityScale));
            player.IsPlayerInWater = false;
            EngineHost.Step();
            Assert.Equal((43f, 1000f, 10f, 4f), (movement.runSpeed, controller.m_JumpForce, controller.mDashForce, body.gravityScale));
            // The speedstone doubles the land run speed from 43 to 86.
            player.GetComponent<StoneSystem>().CurrentStone = "speedstone";
            EngineHost.Step();
            Assert.Equal(86, movement.runSpeed);

            // With isPlayerAlive false, TakeDamage(30) leaves health at 100, and Bow yields
            // exactly one popup, the refusal text with its line break.
            movement.isPlayerAlive = false;
            player.TakeDamage(30);
            Assert.Equal(100, player.WhatIsCurrentHealth());
            EngineHost.PressAction("Bow");
            EngineHost.Wait(0.5f);
            Assert.Equal("cannot do\nthat now !", Popups().Single());
        }

        // P3: Attack hits every enemy in reach once (the lone one too), with the hit effect; a dash touches them for 0.
        [Fact]
        public void MeleeHitsEachEnemyInReachOnce()
        {
            var player = Play();
            var first = Enemy(1.5f);
            var second = Enemy(2);
            // Both enemies drop from 100 to 80, so one Attack deals 20 to each, makes one hit
            // effect per enemy and records 40 DamageGiven, while the Attack trigger fires once.
            EngineHost.PressAction("Attack");
            EngineHost.Step();
            Assert.Equal((80, 80), (first.WhatIsCurrentHealth(), second.WhatIsCurrentHealth()));
            Assert.Equal(2, Count("Hit Effect(Clone)"));
            Assert.Equal(40, PlayerPrefs.GetInt("DamageGiven"));
            Assert.Equal(1, EngineHost.TriggerCount(player.GetComponent<Animator>(), "Attack"));

            // At x 20 the second enemy is out of reach; the next attack, after 0.5 s, takes the
            // first from 80 to 60 alone.
            second.transform.position = new Vector3(20, 1, 0);
            EngineHost.Wait(0.5f);
            EngineHost.PressAction("Attack");
            EngineHost.Step();
            Assert.Equal((60, 80), (first.WhatIsCurrentHealth(), second.WhatIsCurrentHealth()));

            // The dash deals nothing and leaves 60; every ? popup must lie between x -5 and 8,
            // near the first enemy, not at 20 where the second was moved.
            EngineHost.Wait(1);
            EngineHost.PressAction("Dash");
            EngineHost.Step(2);
            Assert.Equal(60, first.WhatIsCurrentHealth());
            Assert.Contains("?", Popups());
            // The dash touches the one enemy in reach, not the one the earlier attack found.
            Assert.All(Object.FindObjectsOfType<TextMeshPro>().Where(t => t.text == "?"),
                t => Assert.InRange(t.transform.position.x, -5, 8));
        }

        // P3: the firestone doubles melee damage with its own attack; no attack in the Hit state.
        [Fact]
        public void FirestoneDoublesMeleeAndHitStateBlocksIt()
        {
            var player = Play();
            var enemy = Enemy(1.5f);
            var animator = player.GetComponent<Animator>();
            // One firestone attack takes 40, twice the plain 20, and fires Attack_Firestone
            // instead of Attack.
            player.GetComponent<StoneSystem>().CurrentStone = "firestone";
            EngineHost.PressAction("Attack");
            EngineHost.Step();
            Assert.Equal(60, enemy.WhatIsCurrentHealth());
            Assert.Equal(1, EngineHost.TriggerCount(animator, "Attack_Firestone"));

            EngineHost.Wait(0.5f);
            // After 0.5 s the animator is forced into Hit; the next Attack press does nothing and
            // health stays 60.
            EngineHost.PlayState(animator, "Hit");
            EngineHost.PressAction("Attack");
            EngineHost.Step();
            Assert.Equal(60, enemy.WhatIsCurrentHealth());
        }

        // P4: Bow spends an arrow and shoots it at 20 u/s: it hurts an enemy, breaks on a wall; without arrows "no arrow !".
        [Fact]
        public void BowShootsArrowsThatHitEnemiesAndWalls()
        {
            // Two arrows: one for the enemy at x 8, one for the wall put in the same spot, then a
            // third press with none left.
            PlayerPrefs.SetInt("arrows", 2);
            var player = Play();
            var enemy = Enemy(8);
            EngineHost.PressAction("Bow");
            // 0.3 s and one more frame let the shot spawn; the count drops to 1 and the HUD shows
            // x1 with two leading spaces.
            EngineHost.Wait(0.3f);
            EngineHost.Step();
            var arrow = Find<ArrowScript>();
            Assert.Equal(1, player.ArrowsLeft);
            Assert.Equal("  x1", Find<TextMeshProUGUI>("Arrows Text").text);
            var x = arrow.transform.position.x;
            // Five frames move the arrow 2 units; at 20 u/s that is 0.1 s, so each Step here is
            // 0.02 s.
            EngineHost.Step(5);
            Assert.Equal(x + 2, arrow.transform.position.x, 1);
            EngineHost.Wait(0.3f);
            // The arrow takes 30, 100 to 70, leaves one Arrow Explosion clone and is removed.
            Assert.Equal(70, enemy.WhatIsCurrentHealth());
            Assert.Equal(1, Count("Arrow Explosion(Clone)"));
            Assert.Null(Find<ArrowScript>());

            // Object.Destroy acts at the end of the frame, so the enemy is gone before the wall
            // shot lands within 0.8 s.
            Object.Destroy(enemy.gameObject);
            // A non-trigger collider tagged Foreground; the arrow breaks on it, leaving a second
            // explosion and no arrow.
            var wall = SceneBuilders.Make("Wall", null, typeof(BoxCollider2D));
            wall.tag = "Foreground";
            wall.transform.position = new Vector3(8, 1, 0);
            EngineHost.PressAction("Bow");
            EngineHost.Wait(0.8f);
            Assert.Equal(0, player.ArrowsLeft);
            Assert.Null(Find<ArrowScript>());
            Assert.Equal(2, Count("Arrow Explosion(Clone)"));

            // With zero arrows one frame is enough for the no arrow ! popup.
            EngineHost.PressAction("Bow");
            EngineHost.Step();
            Assert.Contains("no arrow !", Popups());
        }

        // P4: an arrow stops in a pressure plate; one that hits nothing flies on and is gone after 15 s.
        [Fact]
        public void ArrowLodgesInPlateOrVanishesAfter15Seconds()
        {
            PlayerPrefs.SetInt("arrows", 2);
            Play();
            var plate = SceneBuilders.Make("Pressure Plate", null, typeof(BoxCollider2D));
            // After 1 s the arrow lying at the plate has CanMove false and keeps its x even 5 s
            // after the plate is destroyed.
            plate.transform.position = new Vector3(5, 1, 0);
            EngineHost.PressAction("Bow");
            EngineHost.Wait(1);
            var lodged = Find<ArrowScript>();
            var x = lodged.transform.position.x;
            Assert.False(lodged.CanMove);
            Object.Destroy(plate);
            EngineHost.PressAction("Bow");
            EngineHost.Wait(5);
            Assert.Equal(x, lodged.transform.position.x);
            // The second arrow, shot with no plate, lies between 90 and 100 after 5 s, about 20
            // u/s; 10.4 s more makes 15.4 s, past the 15 s limit, and Unity's overloaded == then
            // reports the destroyed arrow as null.
            var free = Object.FindObjectsOfType<ArrowScript>().Single(a => a != lodged);
            Assert.InRange(free.transform.position.x, 90, 100);
            EngineHost.Wait(10.4f);
            Assert.True(free == null);
        }

        // P5: the shield takes hits first, a hit over 10 pushes back, TakeHealthDamage skips the shield; health 0 ends the game,
        // the player's animator goes to "Dead" and, once it has played, the death is counted once.
        [Fact]
        public void DamageTakesShieldFirstAndHealthZeroEndsTheGame()
        {
            var player = Play();
            var animator = player.GetComponent<Animator>();
            var body = player.GetComponent<Rigidbody2D>();
            var movement = player.GetComponent<PlayerMovement>();
            var ambiance = FindObject("Cinematics").GetComponent<AudioSource>();
            // With a 15 shield, TakeHealthDamage(80) skips it: health goes 100 to 20, the shield
            // stays 15, with the -80 popup, one Hit trigger and a 2.5 shake.
            player.GetShield(15);
            player.TakeHealthDamage(80);
            Assert.Equal((20, 15), (player.WhatIsCurrentHealth(), player.WhatIsCurrentShield()));
            Assert.Contains("-80", Popups());
            Assert.Equal(1, EngineHost.TriggerCount(animator, "Hit"));
            Assert.Equal(2.5f, Find<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain);
            // A hit over 10 takes control while the push runs: one frame later x speed is below
            // -20, and control returns within 0.6 s.
            Assert.False(movement.isPlayerAlive);
            EngineHost.Step();
            Assert.True(body.velocity.x < -20);
            EngineHost.Wait(0.6f);
            Assert.True(movement.isPlayerAlive);

            // TakeDamage(30) spends the 15 shield first and the other 15 on health, 20 to 5, with
            // the no more shield ! popup.
            player.TakeDamage(30);
            Assert.Equal((5, 0), (player.WhatIsCurrentHealth(), player.WhatIsCurrentShield()));
            Assert.Contains("no more shield !", Popups());
            EngineHost.Wait(0.6f);
            // Under the tankstone, 50 damage leaves health at 5; the stone is cleared before the
            // last hit.
            player.GetComponent<StoneSystem>().CurrentStone = "tankstone";
            player.TakeDamage(50);
            Assert.Equal(5, player.WhatIsCurrentHealth());
            player.GetComponent<StoneSystem>().CurrentStone = "none";
            Assert.True(ambiance.isPlaying);

            // Ten damage at 5 health stops at 0, not -5, opens the game-over panel, sets IsDead,
            // slows time to 0.3 and stops the Cinematics ambiance.
            player.TakeDamage(10);
            Assert.Equal(0, player.WhatIsCurrentHealth());
            Assert.True(Find<GameManager>().gameOverPanel.activeSelf);
            Assert.True(animator.GetBool("IsDead"));
            Assert.Equal(0.3f, Time.timeScale);
            Assert.False(ambiance.isPlaying);
            EngineHost.Step();
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Dead"));
            // The 8 s wait lets the Dead state play out before DeathCount reads 1, counted a
            // single time.
            EngineHost.Wait(8);
            Assert.Equal(1, PlayerPrefs.GetInt("DeathCount"));
        }

        // P6: a heal or shield pickup touched by the player adds up to the maximum, counts, gives XP and goes after its sound.
        [Fact]
        public void PickupsHealAndShieldUpToMaximum()
        {
            var player = Play();
            // At full health the heal pickup is left alone and its sprite still shows; it is
            // destroyed so the player cannot take it later.
            var full = Pickup<HealthPickup>(p => p.healAmount = 30);
            EngineHost.Step(2);
            Assert.True(full.GetComponent<SpriteRenderer>().enabled);
            Object.Destroy(full.gameObject);

            // 50 health damage, then 0.6 s for the push to end; the 30 heal then brings 50 to 80.
            player.TakeHealthDamage(50);
            EngineHost.Wait(0.6f);
            var heal = Pickup<HealthPickup>(p => p.healAmount = 30);
            EngineHost.Step(2);
            Assert.Equal(80, player.WhatIsCurrentHealth());
            Assert.Contains("+30", Popups());
            // TotalHealUsed counts points healed, 30, and HealItemUsed counts pickups, 1;
            // TotalHealUsed_1 turns 1 and XP reaches 20.
            Assert.Equal((30, 1), (PlayerPrefs.GetInt("TotalHealUsed"), PlayerPrefs.GetInt("HealItemUsed")));
            Assert.Equal(1, PlayerPrefs.GetInt("TotalHealUsed_1"));
            Assert.Equal(20, player.CurrentXp);
            // The pickup hides its sprite and plays its 0.5 s sound instead of vanishing at once;
            // its Item Pickup effect is cloned once.
            Assert.False(heal.GetComponent<SpriteRenderer>().enabled);
            Assert.True(heal.GetComponent<AudioSource>().isPlaying);
            Assert.Equal(1, Count("Item Pickup(Clone)"));

            // A 150 shield pickup on an empty shield stops at 100 and shows +100; TotalHealUsed
            // grows by the 100 applied, 30 to 130, and XP rises from 20 to 30.
            var shield = Pickup<ShieldPickup>(p => p.healAmount = 150);
            EngineHost.Step(2);
            Assert.Equal(100, player.WhatIsCurrentShield());
            Assert.Contains("+100", Popups());
            Assert.Equal((130, 1), (PlayerPrefs.GetInt("TotalHealUsed"), PlayerPrefs.GetInt("ShieldItemUsed")));
            Assert.Equal(30, player.CurrentXp);
            // 0.6 s outlasts the 0.5 s clip, after which both pickups are destroyed.
            EngineHost.Wait(0.6f);
            Assert.True(heal == null && shield == null);
        }

        /// <summary>
        /// Builds a pickup of type T on the player's spot so it is touched at once; itemPickup is
        /// set by reflection, so T needs a public field of that exact name or GetField returns null
        /// and SetValue throws. wire runs last so it can override anything set here.
        /// </summary>
        private static T Pickup<T>(System.Action<T> wire) where T : MonoBehaviour
        {
            T pickup = null;
            EngineHost.Build(() =>
            {
                var go = SceneBuilders.Make(typeof(T).Name, null, typeof(BoxCollider2D), typeof(SpriteRenderer),
                    typeof(AudioSource), typeof(T));
                go.GetComponent<BoxCollider2D>().isTrigger = true;
                // A 0.5 s clip, the length the pickup fact waits out; playOnAwake is off so the
                // source stays silent until the pickup is taken.
                go.GetComponent<AudioSource>().clip = new AudioClip("pickup", 0.5f);
                go.GetComponent<AudioSource>().playOnAwake = false;
                SceneBuilders.Make("Sparkles", go.transform, typeof(ParticleSystem));
                go.transform.position = Find<PlayerSystem>().transform.position;
                pickup = go.GetComponent<T>();
                typeof(T).GetField("itemPickup").SetValue(pickup, EngineHost.Prefab("Item Pickup", typeof(ParticleSystem)));
                wire(pickup);
            });
            return pickup;
        }

        // P7: poison hurts 6 at once and every 2 s for 10 s, a second one meanwhile is ignored; a grab throws the player for 1.7 s.
        [Fact]
        public void PoisonTicksAndGrabThrowsThePlayer()
        {
            var player = Play();
            var blood = EngineHost.Prefab("Blood", typeof(ParticleSystem));
            // The second AddPoison during the first does nothing: health drops once, 100 to 94,
            // with one blood clone and one Poison trigger on the health bar.
            player.AddPoison(10, 6, blood);
            player.AddPoison(10, 6, blood);
            Assert.Equal(94, player.WhatIsCurrentHealth());
            Assert.Equal(1, Count("Blood(Clone)"));
            Assert.Equal(1, EngineHost.TriggerCount(FindObject("Health Bar").GetComponent<Animator>(), "Poison"));
            // After 9 s four more ticks of 6, one each 2 s, have landed: 94 to 70.
            EngineHost.Wait(9);
            Assert.Equal(70, player.WhatIsCurrentHealth());
            // Two more seconds end the 10 s poison; a new AddPoison then deals its first 6 at once
            // again.
            EngineHost.Wait(2);
            var health = player.WhatIsCurrentHealth();
            player.AddPoison(10, 6, blood);
            Assert.Equal(health - 6, player.WhatIsCurrentHealth());

            var body = player.GetComponent<Rigidbody2D>();
            var animator = player.GetComponent<Animator>();
            // Grabbed throws the player, x above 15 and y above 20, sets Thrown and takes control;
            // after 1.7 s all of it reverts and gravity is back at the land value of 4.
            player.Grabbed();
            EngineHost.Step();
            Assert.True(body.velocity.x > 15 && body.velocity.y > 20);
            Assert.True(animator.GetBool("Thrown"));
            Assert.False(player.GetComponent<PlayerScript>().CanPlay);
            EngineHost.Wait(1.7f);
            Assert.False(animator.GetBool("Thrown"));
            Assert.True(player.GetComponent<PlayerScript>().CanPlay);
            Assert.Equal(4, body.gravityScale);
        }

        // P8: holding View widens the view up to 130 and releasing brings it back to 100; a shake lasts its duration.
        [Fact]
        public void ViewZoomsWhileHeldAndCameraShakes()
        {
            var player = Play();
            var lens = player.virtualCamera;
            // Holding View widens the view from 100: 118 to 121 after 0.25 s, 130 to 131.6 a
            // second later; release brings it to 98.4 to 100 within a second.
            EngineHost.HoldAction("View");
            EngineHost.Wait(0.25f);
            Assert.InRange(lens.m_Lens.FieldOfView, 118, 121);
            EngineHost.Wait(1);
            Assert.InRange(lens.m_Lens.FieldOfView, 130, 131.6f);
            EngineHost.ReleaseAction("View");
            EngineHost.Wait(1);
            Assert.InRange(lens.m_Lens.FieldOfView, 98.4f, 100);

            // ChangeViewCapacity(false) blocks the zoom: 2.5 s of holding leaves the view at 100
            // with exactly one popup, whose text lacks the line break and ! of the other refusal.
            player.ChangeViewCapacity(false);
            EngineHost.HoldAction("View");
            EngineHost.Wait(2.5f);
            Assert.InRange(lens.m_Lens.FieldOfView, 98.4f, 100);
            Assert.Equal(new[] { "cannot do that now" }, Popups());

            // CameraShake(0.5) sets amplitude 2.5 and it returns to 0 after 0.6 s; once 500 health
            // damage has brought health to 0, a new shake leaves it at 0.
            var noise = Find<CinemachineBasicMultiChannelPerlin>();
            Find<GlobalVariables>().CameraShake(0.5f);
            Assert.Equal(2.5f, noise.m_AmplitudeGain);
            EngineHost.Wait(0.6f);
            Assert.Equal(0, noise.m_AmplitudeGain);
            player.TakeHealthDamage(500);
            Find<GlobalVariables>().CameraShake(0.5f);
            Assert.Equal(0, noise.m_AmplitudeGain);
        }

        /// <summary>
        /// Returns the first component of type T whose object has the given name; First throws
        /// InvalidOperationException when none matches, so a missing HUD text fails the fact right
        /// there.
        /// </summary>
        private static T Find<T>(string name) where T : Component =>
            Object.FindObjectsOfType<T>().First(c => c.name == name);
    }
}
