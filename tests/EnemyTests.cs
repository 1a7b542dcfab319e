/*
 * Tests enemy and hazard behaviour in the desert level with xUnit facts. Each fact builds its
 * enemies in code, advances time, and checks health, on-screen texts, animator triggers, spawned
 * clones and PlayerPrefs counters. Every fact starts with Level, so the player's health starts at
 * 100 and distances are measured from x = 0. Enemy, Box and Shot assemble GameObjects from lists
 * of component types; only Enemy runs its setup callback inside EngineHost.Build. Texts and Count
 * read the scene back by scanning every TMP_Text and every Transform. Timed checks bracket each
 * delay with one wait just short of it and one just past it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Pathfinding;
using Sprites._Main_character.Scripts;
using Sprites.Ennemies;
using Sprites.Ennemies.Enemy_life_indicator;
using Sprites.Ennemies.Hirsken;
using Sprites.Ennemies.Laser;
using Sprites.Ennemies.Laser.Attack.Laser_Ray;
using Sprites.Ennemies.Lava;
using Sprites.Ennemies.Robit;
using Sprites.Ennemies.Slime;
using Sprites.Ennemies.Slime.bubulle;
using Sprites.Ennemies.Snaky;
using Sprites.Ennemies.Spikes;
using Sprites.Ennemies.Wuhan;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Xunit;

namespace Tests
{
    public class EnemyTests : GameTest
    {
        // What a moving enemy carries besides its EnnemySystem: a body moved by its A* agent.
        private static readonly Type[] Mover = { typeof(Rigidbody2D), typeof(AIPath), typeof(AIDestinationSetter) };

        /// <summary>Loads the desert level, waits out its overview and stands the player at the origin.</summary>
        private static PlayerSystem Level()
        {
            Load("1 - Dusty Desert");
            // The facts count their times from the end of this 2.1 s wait.
            EngineHost.Wait(2.1f);
            var player = Find<PlayerSystem>();
            player.transform.position = new Vector3(0, 1, 0);
            // Zeroing the velocity stops motion left over from loading from carrying the player
            // off the spot the facts measure from.
            player.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            return player;
        }

        /// <summary>Places an enemy (collider, animator, sound, EnnemySystem and the given scripts), wired before Awake.</summary>
        private static GameObject Enemy(string name, float x, float y, int health, Action<GameObject> wire, params Type[] scripts)
        {
            GameObject go = null;
            EngineHost.Build(() =>
            {
                // The four base components come before the requested scripts, so every enemy gets
                // a collider, animator, audio source and EnnemySystem whatever else it asks for.
                go = SceneBuilders.Make(name, null, new[] { typeof(BoxCollider2D), typeof(Animator), typeof(AudioSource),
                    typeof(EnnemySystem) }.Concat(scripts).ToArray());
                go.tag = "Ennemy";
                // The layer is looked up by its name string, so this spelling must match the
                // project's layer list exactly.
                go.layer = LayerMask.NameToLayer("Ennemy");
                go.transform.position = new Vector3(x, y, 0);
                // Only moving enemies carry a Rigidbody2D. Turning its gravity off keeps an enemy
                // placed in the air at its height unless its own script moves it, as with the air
                // patrol at y 5.
                if (go.GetComponent<Rigidbody2D>())
                {
                    go.GetComponent<Rigidbody2D>().gravityScale = 0;
                }

                var system = go.GetComponent<EnnemySystem>();
                system.ennemyName = name;
                system.maxHealth = health;
                // E1 counts the "Blood(Clone)" copies of this prefab to check that a hit bleeds.
                system.bloodEffect = EngineHost.Prefab("Blood", typeof(ParticleSystem));
                // The callback runs last, so it can override any value set above and reach every
                // component already added.
                wire?.Invoke(go);
            });
            return go;
        }

        /// <summary>
        /// Builds scenery, trigger zones and marker points from one box collider. A zero size, as
        /// used for Spot and Wuhan Spot, gives a marker that the enemy scripts only read through
        /// its transform.
        /// </summary>
        private static GameObject Box(string name, string tag, float x, float y, float w, float h, bool trigger, params Type[] scripts)
        {
            var go = SceneBuilders.Make(name, null, new[] { typeof(BoxCollider2D) }.Concat(scripts).ToArray());
            go.tag = tag;
            // Only the Foreground tag puts the box on the Foreground layer, which the patrol and
            // robit sight facts rely on. Any other tag, such as Patrol Collider, leaves the box on
            // Default.
            go.layer = LayerMask.NameToLayer(tag == "Foreground" ? "Foreground" : "Default");
            go.transform.position = new Vector3(x, y, 0);
            go.GetComponent<BoxCollider2D>().size = new Vector2(w, h);
            go.GetComponent<BoxCollider2D>().isTrigger = trigger;
            return go;
        }

        /// <summary>
        /// Builds a projectile prefab with no gravity and a 0.4 by 0.4 trigger collider, so a
        /// bubble or ray flies straight and reports hits through trigger events rather than
        /// physical contact.
        /// </summary>
        private static GameObject Shot(string name, params Type[] scripts)
        {
            var shot = EngineHost.Prefab(name, new[] { typeof(Rigidbody2D), typeof(BoxCollider2D) }.Concat(scripts).ToArray());
            shot.GetComponent<Rigidbody2D>().gravityScale = 0;
            shot.GetComponent<BoxCollider2D>().isTrigger = true;
            shot.GetComponent<BoxCollider2D>().size = new Vector2(0.4f, 0.4f);
            return shot;
        }

        /// <summary>
        /// Gathers the text of every TMP_Text in the scene, so damage popups, the "?" and "!" marks
        /// and quest messages all appear in one list.
        /// </summary>
        private static List<string> Texts() =>
            UnityEngine.Object.FindObjectsOfType<TMP_Text>().Select(t => t.text).ToList();

        /// <summary>
        /// Matches object names exactly, so spawned copies are counted under the "(Clone)" suffix
        /// that Instantiate gives them, e.g. "Blood(Clone)".
        /// </summary>
        private static int Count(string name) =>
            UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.gameObject.name == name);

        // E1: a hit shows "-N", bleeds and plays "Hit"; the lethal one gives 35 XP, "Dead", the kill after 1.5 s, then the enemy goes.
        [Fact]
        public void EnemyBleedsOnHitAndDiesWithXpAndKillCount()
        {
            var player = Level();
            var enemy = Enemy("Ennemy", 10, 0.5f, 30, null);
            var system = enemy.GetComponent<EnnemySystem>();
            EngineHost.Step();

            // 30 health minus 10 leaves 20. The same hit must produce one "-10" popup, one blood
            // clone and one Hit trigger.
            system.TakeDamage(10);
            Assert.Equal(20, system.WhatIsCurrentHealth());
            Assert.Contains("-10", Texts());
            Assert.Equal(1, Count("Blood(Clone)"));
            Assert.Equal(1, Triggers(enemy, "Hit"));

            // The first 20 takes health from 20 to 0 and kills. The second lands on a dead enemy
            // and must add neither a second Dead trigger nor more XP, which the counts of 1 and 35
            // check.
            system.TakeDamage(20);
            system.TakeDamage(20);
            Assert.True(system.IsDead);
            Assert.Equal(35, player.CurrentXp);
            Assert.Equal(1, Triggers(enemy, "Dead"));
            // The waits of 1.4 s and then 0.2 s bracket the 1.5 s delay before the kill is
            // recorded. The count is still 0 at 1.4 s and 1 at 1.6 s, both in the overall counter
            // and in EnnemiesKilled_ followed by the enemy's name.
            EngineHost.Wait(1.4f);
            Assert.Equal(0, PlayerPrefs.GetInt("EnnemiesKilled"));
            EngineHost.Wait(0.2f);
            Assert.Equal(1, PlayerPrefs.GetInt("EnnemiesKilled"));
            Assert.Equal(1, PlayerPrefs.GetInt("EnnemiesKilled_Ennemy"));
            // XP rises from 35 to 85 together with the "the beginning" text, so the first kill
            // also pays 50 more. The final check relies on the destroyed GameObject converting to
            // false.
            Assert.Equal(85, player.CurrentXp);
            Assert.Contains("the beginning", Texts());
            Assert.False(enemy);
        }

        // E1: a guard shows "!" only, a boss drops hits for 2 s after one, a blank hit shows "?" once a second, the 10th kill of a kind is a quest.
        [Fact]
        public void EnemyGuardsStunsBlanksAndRewardsTenKills()
        {
            Level();
            var guard = Enemy("Ennemy", 10, 0.5f, 30, null).GetComponent<EnnemySystem>();
            // With IsProtecting set, a 10 hit leaves health at 30. The filter over "!" and "-10"
            // must return only "!", so no damage popup is shown.
            guard.IsProtecting = true;
            guard.TakeDamage(10);
            Assert.Equal(30, guard.WhatIsCurrentHealth());
            Assert.Equal(new[] { "!" }, Texts().Where(t => t == "!" || t == "-10"));

            // The name carries a "[BOSS]" prefix. Of two back-to-back hits only the first lands,
            // taking health from 100 to 90.
            var boss = Enemy("[BOSS] Blade", 20, 0.5f, 100, null).GetComponent<EnnemySystem>();
            boss.TakeDamage(10);
            boss.TakeDamage(10);
            // A hit 1.9 s later is still ignored, while one at 2.1 s lands and takes health from
            // 90 to 80, which brackets the 2 s window.
            EngineHost.Wait(1.9f);
            boss.TakeDamage(10);
            Assert.Equal(90, boss.WhatIsCurrentHealth());
            EngineHost.Wait(0.2f);
            boss.TakeDamage(10);
            Assert.Equal(80, boss.WhatIsCurrentHealth());

            var blank = Enemy("Slime", 30, 0.5f, 30, null).GetComponent<EnnemySystem>();
            // Two zero-damage hits in the same frame give a single "?" and leave health at 30.
            blank.TakeDamage(0);
            blank.TakeDamage(0);
            Assert.Single(Texts().Where(t => t == "?"));
            Assert.Equal(30, blank.WhatIsCurrentHealth());

            // Nine Slime kills are preset, so the lethal 30 below is the tenth. EnnemiesKilled_1
            // is preset as well. The 1.6 s wait covers the 1.5 s kill delay.
            PlayerPrefs.SetInt("EnnemiesKilled_Slime", 9);
            PlayerPrefs.SetInt("EnnemiesKilled_1", 1);
            blank.TakeDamage(30);
            EngineHost.Wait(1.6f);
            Assert.Contains("Slime fan", Texts());
            Assert.Equal(1, PlayerPrefs.GetInt("EnnemiesKilled_Slime1"));
        }

        // E2: a patrol walks right at 60% speed with the agent off, turns at a ledge and at a wall, and gives the agent back when it stops.
        [Fact]
        public void GroundPatrolTurnsAtLedgeAndWall()
        {
            Level();
            // The wall spans x 1984.5 to 1985.5, to the left of the enemy, so the walk right meets
            // the ledge first and the walk back meets the wall.
            Box("Wall", "Foreground", 1985, 2, 1, 4, false);
            var enemy = Enemy("Ennemy", 1995, 0.5f, 30, go =>
            {
                var patrol = go.GetComponent<PatrolScript>();
                // The ground checker sits 0.8 ahead of the enemy and 0.4 below it.
                patrol.groundCheckerPosition = Child(go, "Ground Checker", 0.8f, -0.4f);
                // Speed 5 at 60% is 3 a second, so the enemy moves from 1995 to 1998 in 1 s.
                patrol.patrolSpeed = 5;
            }, Mover.Append(typeof(PatrolScript)).ToArray());
            // The A* agent stays off while the patrol runs, and disabling the patrol at the end
            // must switch it back on.
            Assert.False(enemy.GetComponent<AIPath>().enabled);

            EngineHost.Wait(1);
            Assert.Equal(1998f, enemy.transform.position.x, 1);
            EngineHost.Wait(0.5f);
            // Within the next 0.5 s it has turned, shown by a y rotation of 180. Its position at
            // that moment is the reference for the walk back.
            Assert.Equal(180f, enemy.transform.eulerAngles.y, 1);
            var turnedAt = enemy.transform.position.x;
            EngineHost.Wait(1);
            // One second after the turn it must stand 5 left of that reference point.
            Assert.Equal(turnedAt - 5, enemy.transform.position.x, 1);

            // Two more seconds bring it to the wall. It must have turned back to 0 and still be
            // right of 1986.5, one unit clear of the wall's right face at 1985.5.
            EngineHost.Wait(2);
            Assert.Equal(0f, enemy.transform.eulerAngles.y, 1);
            Assert.True(enemy.transform.position.x > 1986.5f);

            enemy.GetComponent<PatrolScript>().enabled = false;
            Assert.True(enemy.GetComponent<AIPath>().enabled);
        }

        // E2: an air patrol flies right at 60% speed and turns at Foreground ahead of its upper or lower probe.
        [Fact]
        public void AirPatrolTurnsAtForegroundAhead()
        {
            Level();
            // The overhang spans x 14 to 16 and y 6 to 8, above the enemy's flight line at y 5, so
            // only the upper probe can meet it.
            Box("Overhang", "Foreground", 15, 7, 2, 2, false);
            var enemy = Enemy("Ennemy", 5, 5, 30, null, Mover.Append(typeof(AirPatrolScript)).ToArray());

            // At 3 a second the enemy reaches x 8 after 1 s. 1.5 s later it has turned short of
            // 11.6, before the overhang's left face at 14.
            EngineHost.Wait(1);
            Assert.Equal(8f, enemy.transform.position.x, 1);
            EngineHost.Wait(1.5f);
            Assert.Equal(180f, enemy.transform.eulerAngles.y, 1);
            Assert.True(enemy.transform.position.x < 11.6f);
        }

        // E3: the label reads "/ LIFE FULL", then "/ cur/max", mirrored when its enemy faces left, with "Hit" once per change.
        [Fact]
        public void LifeLabelFollowsHealthAndFacing()
        {
            Level();
            EnemyLifeIndicatorScript label = null;
            var enemy = Enemy("Ennemy", 10, 0.5f, 30, go =>
            {
                // The label is a child 1 unit above the enemy with its own text and animator. The
                // indicator is added only after that child exists, and it is linked to the enemy's
                // EnnemySystem inside the same callback.
                label = Child(go, "Life", 0, 1, typeof(TextMeshPro), typeof(Animator)).gameObject.AddComponent<EnemyLifeIndicatorScript>();
                label.ennemySystem = go.GetComponent<EnnemySystem>();
            });
            var text = label.GetComponent<TextMeshPro>();
            // Before any frame has run the text is the full-life form. One step later it shows
            // current health over maximum.
            Assert.Equal("/ LIFE FULL", text.text);
            EngineHost.Step();
            Assert.Equal("/ 30/30", text.text);

            // The enemy takes a 10 hit and turns to face left in the same frame. Two steps later
            // the text reads "20/30 \", with the slash moved to the other side, and the label's
            // world y rotation stays 0. Exactly one Hit trigger fires for the one change.
            enemy.GetComponent<EnnemySystem>().TakeDamage(10);
            enemy.transform.eulerAngles = new Vector3(0, -180, 0);
            EngineHost.Step(2);
            Assert.Equal("20/30 \\", text.text);
            Assert.Equal(0f, label.transform.eulerAngles.y, 1);
            Assert.Equal(1, Triggers(label.gameObject, "Hit"));
        }

        // E4: a slime within 15 plays "Attack" and blows a bubble 0.5 s later; the bubble hurts the player 20 and pops. A slime
        // facing the player on its left dodges 3 that way, onto the floor it checked.
        [Fact]
        public void SlimeBubbleHurtsPlayerAndDodgesTowardIt()
        {
            var player = Level();
            // Builds a slime at a given x with a given attack period and bullet. The mouth child
            // at x -1 and the dodge checker at x +2 are offsets from the slime.
            GameObject Slime(float x, float attack, GameObject bullet) => Enemy("Slime", x, 0.5f, 30, go =>
            {
                go.GetComponent<AIPath>().maxSpeed = 1;
                go.GetComponent<PatrolScript>().groundCheckerPosition = Child(go, "Ground Checker", 0.8f, -0.4f);
                var ia = go.GetComponent<SlimeIa>();
                ia.startTimeBetweenAttack = attack;
                ia.bulletSprite = bullet;
                ia.bulletTransform = Child(go, "Mouth", -1, 1);
                ia.dodgeParticle = EngineHost.Prefab("Dodge", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
                ia.dodgeRightChecker = Child(go, "Dodge Checker", 2, -0.4f);
            }, Mover.Concat(new[] { typeof(SpriteRenderer), typeof(PatrolScript), typeof(SlimeIa) }).ToArray());

            // Each bubble that pops leaves a copy of this impact prefab, which the fact counts.
            var bubble = Shot("Bubble", typeof(BubulleScript));
            bubble.GetComponent<BubulleScript>().impactEffect = EngineHost.Prefab("Bubble Impact", typeof(ParticleSystem));
            // At x 10 the slime is 10 from the player, inside the 15 range. Its 3 s period allows
            // only one bubble during the checks below.
            var slime = Slime(10, 3, bubble);
            EngineHost.Step();
            Assert.Equal(1, Triggers(slime, "Attack"));
            // The bubble clone appears 0.5 s after the Attack trigger.
            EngineHost.Wait(0.5f);
            Assert.Equal(1, Count("Bubble(Clone)"));
            // Within 2 s the bubble reaches the player and is destroyed. It leaves one impact
            // clone and health of 100 minus 20, which is 80.
            EngineHost.Wait(2);
            Assert.Equal(0, Count("Bubble(Clone)"));
            Assert.Equal(1, Count("Bubble Impact(Clone)"));
            Assert.Equal(80, player.WhatIsCurrentHealth());

            // The first slime is killed so that it cannot hit the player during the dodge check.
            slime.GetComponent<EnnemySystem>().TakeDamage(30);
            // The dodger stands 8 to the right of the player with a 100 s attack period, so it
            // does not fire here.
            var dodger = Slime(player.transform.position.x + 8, 100, EngineHost.Prefab("Spit")).transform;
            var sprite = dodger.GetComponent<SpriteRenderer>();
            // Steps until the sprite renderer turns off, which marks the start of the dodge. The
            // loop stops after 500 steps so the fact cannot run forever.
            for (var i = 0; i < 500 && sprite.enabled; i++)
            {
                EngineHost.Step();
            }

            // 0.6 s after the dodge starts, the slime must be 3 further left, toward the player.
            var x = dodger.position.x;
            EngineHost.Wait(0.6f);
            Assert.Equal(x - 3, dodger.position.x, 1);
        }

        /// <summary>
        /// Builds a robit at x with a plain child named Life 1 above it, speed 6 and a gun 1 ahead.
        /// The Life child is what the death check counts.
        /// </summary>
        private static GameObject Robit(float x)
        {
            return Enemy("Robit", x, 0.5f, 30, go =>
            {
                Child(go, "Life", 0, 1);
                go.GetComponent<AIPath>().maxSpeed = 6;
                go.GetComponent<PatrolScript>().groundCheckerPosition = Child(go, "Ground Checker", 0.8f, -0.4f);
                go.GetComponent<RobitIa>().bulletSprite = EngineHost.Prefab("Robit Bullet");
                go.GetComponent<RobitIa>().bulletTransform = Child(go, "Gun", 1, 0);
            }, Mover.Append(typeof(PatrolScript)).Append(typeof(RobitIa)).ToArray());
        }

        // E5: a robit in sight chases, plays "Attack" and shoots 0.5 s later; killed, it loses its label, counts the kill, then goes.
        [Fact]
        public void RobitShootsAndItsDeathIsCounted()
        {
            Level();
            // At x 20 the robit can see the player at x 0. One step gives an Attack trigger, and
            // 0.5 s later there is one bullet clone.
            var robit = Robit(20);
            EngineHost.Step();
            Assert.Equal(1, Triggers(robit, "Attack"));
            EngineHost.Wait(0.5f);
            Assert.Equal(1, Count("Robit Bullet(Clone)"));
            // After 1.5 s of chasing it is left of 19, closer to the player.
            EngineHost.Wait(1);
            Assert.True(robit.transform.position.x < 19);

            // One step after the lethal hit the robit still exists, but its Life child is gone.
            // The kill is counted by 1.5 s, and the object is destroyed within the 2 s after that.
            robit.GetComponent<EnnemySystem>().TakeDamage(30);
            EngineHost.Step();
            Assert.True(robit);
            Assert.Equal(0, Count("Life"));
            EngineHost.Wait(1.5f);
            Assert.Equal(1, PlayerPrefs.GetInt("EnnemiesKilled"));
            EngineHost.Wait(2);
            Assert.False(robit);
        }

        // E5: 10 s out of sight a robit shows "?" and patrols (a glimpse of the player starts the 10 s again), "!" when it
        // sees the player again; beyond 75 it does nothing.
        [Fact]
        public void RobitPatrolsWhenPlayerHiddenAndFreezesFarAway()
        {
            Level();
            var robit = Robit(20);
            // The wall at x 10 stands between the robit and the player and hides the player.
            var wall = Box("Wall", "Foreground", 10, 2, 1, 4, false);
            // After 6 s hidden, the wall is switched off for one step to give the robit a glimpse.
            // The patrol must still be off 9.9 s after that glimpse and on at 10.1 s. Had the
            // glimpse not restarted the count, 15.9 s hidden would already exceed 10 at the first
            // check.
            EngineHost.Wait(6);
            wall.SetActive(false);
            EngineHost.Step();
            wall.SetActive(true);
            EngineHost.Wait(9.9f);
            Assert.False(robit.GetComponent<PatrolScript>().enabled);
            EngineHost.Wait(0.2f);
            Assert.True(robit.GetComponent<PatrolScript>().enabled);
            Assert.Contains("?", Texts());

            // Destroying the wall restores the line of sight. Within two steps the patrol stops
            // and "!" appears.
            UnityEngine.Object.Destroy(wall);
            EngineHost.Step(2);
            Assert.False(robit.GetComponent<PatrolScript>().enabled);
            Assert.Contains("!", Texts());

            // At x 100 this robit is 100 from the player, beyond the 75 limit. After 2 s it must
            // have no destination and no Attack trigger.
            var far = Robit(100);
            EngineHost.Wait(2);
            Assert.Null(far.GetComponent<AIDestinationSetter>().target);
            Assert.Equal(0, Triggers(far, "Attack"));
        }

        // E6: a snaky under 20 shows "!", chases and bites, again once its cooldown is over; 20 to 200 away it shows "?" and
        // patrols, turning at a patrol collider; dead, it stands still.
        [Fact]
        public void SnakyChasesBitesThenPatrols()
        {
            var player = Level();
            // The snaky starts 15 from the player, under the 20 range. Its target is preset to the
            // player, and its bite does 12 with a 1 s cooldown.
            var snaky = Enemy("Snaky", 15, 0.5f, 30, go =>
            {
                go.GetComponent<AIPath>().maxSpeed = 5;
                go.GetComponent<AIDestinationSetter>().target = player.transform;
                var ia = go.GetComponent<SnakyIa>();
                ia.aipath = go.GetComponent<AIPath>();
                ia.ennemyDamage = 12;
                ia.startTimeBetweenAttack = 1;
                // The head is a 0.5 by 0.5 trigger child placed up and ahead of the body.
                var head = Child(go, "Head", 0.5f, 0.5f, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
                head.isTrigger = true;
                head.size = new Vector2(0.5f, 0.5f);
            }, Mover.Append(typeof(SnakyIa)).ToArray());
            EngineHost.Step();
            Assert.Contains("!", Texts());
            // After 3 s the player's health is 100 minus 12, which is 88, and one isAttacking
            // trigger has fired.
            EngineHost.Wait(3);
            Assert.Equal(88, player.WhatIsCurrentHealth());
            Assert.Equal(1, Triggers(snaky, "isAttacking"));

            // At x -60 the player is more than 20 and less than 200 away, so within two steps "?"
            // shows.
            player.transform.position = new Vector3(-60, 1, 0);
            EngineHost.Step(2);
            Assert.Contains("?", Texts());
            // The sign of the snaky's velocity gives its patrol direction. A trigger box tagged
            // Patrol Collider is placed 2 ahead on that side, and 3 s later the velocity sign must
            // have flipped.
            var direction = Mathf.Sign(snaky.GetComponent<Rigidbody2D>().velocity.x);
            Box("Patrol Stop", "Patrol Collider", snaky.transform.position.x + direction * 2, 1, 0.5f, 2, true);
            EngineHost.Wait(3);
            Assert.Equal(-direction, Mathf.Sign(snaky.GetComponent<Rigidbody2D>().velocity.x));

            // Back near it, the player is bitten again, its cooldown long over; killed, it no longer chases.
            player.transform.position = new Vector3(snaky.transform.position.x + 5, 1, 0);
            // After 1.5 s close to the snaky, the second bite has landed: 88 minus 12 is 76.
            EngineHost.Wait(1.5f);
            Assert.Equal(76, player.WhatIsCurrentHealth());
            // The player is moved 10 further away before the kill, so a live snaky would have a
            // reason to move. Its x must not change over the next second.
            player.transform.position += new Vector3(10, 0, 0);
            snaky.GetComponent<EnnemySystem>().TakeDamage(30);
            EngineHost.Step();
            var x = snaky.transform.position.x;
            EngineHost.Wait(1);
            Assert.Equal(x, snaky.transform.position.x);
        }

        // E7: a turret plays "Attack" and fires a ray at the player each period; a fixed one drops a 500 ray; a dead player draws no shots.
        [Fact]
        public void LaserTurretsShootPlayerUntilDead()
        {
            var player = Level();
            // Builds a turret at x, y with a 1 s attack period. A fixed turret gets a
            // FixedLaserRayScript ray; the other kind gets a LaserRayScript ray with damage 10.
            // One prefab fills both bullet fields.
            LaserIa Turret(float x, float y, bool isFixed) => Enemy("Laser", x, y, 30, go =>
            {
                var laser = go.GetComponent<LaserIa>();
                laser.isLaserFixed = isFixed;
                laser.startTimeBetweenAttack = 1;
                laser.attackLight = Child(go, "Attack Light", 0, 0, typeof(Light2D)).GetComponent<Light2D>();
                var ray = Shot(isFixed ? "Fixed Ray" : "Ray", isFixed ? typeof(FixedLaserRayScript) : typeof(LaserRayScript));
                if (!isFixed)
                {
                    ray.GetComponent<LaserRayScript>().damage = 10;
                    ray.GetComponent<LaserRayScript>().playerImpactEffect = EngineHost.Prefab("Ray Impact");
                }
                else
                {
                    ray.GetComponent<FixedLaserRayScript>().playerImpactEffect = EngineHost.Prefab("Ray Impact");
                }

                laser.bulletSprite = laser.fixedBulletSprite = ray;
                // The muzzle sits 1.5 below the turret's centre.
                laser.bulletTransform = Child(go, "Muzzle", 0, -1.5f);
            }, typeof(LaserIa)).GetComponent<LaserIa>();

            // The turret at (8, 5) attacks on the first step. 0.8 s later its ray has hit, giving
            // 100 minus 10, which is 90, and one impact clone. By 1.2 s a second Attack shows the
            // 1 s period.
            var turret = Turret(8, 5, false);
            EngineHost.Step();
            Assert.Equal(1, Triggers(turret.gameObject, "Attack"));
            EngineHost.Wait(0.8f);
            Assert.Equal(90, player.WhatIsCurrentHealth());
            Assert.Equal(1, Count("Ray Impact(Clone)"));
            EngineHost.Wait(0.4f);
            Assert.Equal(2, Triggers(turret.gameObject, "Attack"));

            // The fixed turret at (0, 8) is straight above the player. Within 0.6 s its ray takes
            // the player's health to 0.
            var dropper = Turret(0, 8, true);
            EngineHost.Wait(0.6f);
            Assert.Equal(0, player.WhatIsCurrentHealth());
            // Over the next 3 s the fixed turret does not attack again, and the moving one stays
            // at 3 attacks or fewer. At 1 s a period, a living player would have drawn about 5 by
            // then.
            EngineHost.Wait(3);
            Assert.Equal(1, Triggers(dropper.gameObject, "Attack"));
            Assert.True(Triggers(turret.gameObject, "Attack") <= 3);
        }

        // E8: a hirsken idles 8-20 s, then flies to a spot; killed, it falls to the ground and gives 500 XP; lying there, it
        // counts once as a kill of its kind, then goes.
        [Fact]
        public void HirskenFliesBetweenSpotsAndFallsWhenKilled()
        {
            var player = Level();
            // The hirsken starts at (0, 5), above the player, with a trigger collider and speed 2.
            // Its only spot is a zero-size marker at (60, 5).
            var hirsken = Enemy("Hirsken", 0, 5, 30, go =>
            {
                go.GetComponent<BoxCollider2D>().isTrigger = true;
                go.GetComponent<AIPath>().maxSpeed = 2;
                go.GetComponent<HirskenIa>().spots = new List<Transform> { Box("Spot", "Untagged", 60, 5, 0, 0, true).transform };
            }, Mover.Append(typeof(HirskenIa)).ToArray());
            var animator = hirsken.GetComponent<Animator>();
            // At 7.9 s the Fly bool is still false, and at 20.1 s it is true, which brackets the 8
            // to 20 s idle. By then the hirsken has moved right, toward the spot.
            EngineHost.Wait(7.9f);
            Assert.False(animator.GetBool("Fly"));
            EngineHost.Wait(12.2f);
            Assert.True(animator.GetBool("Fly"));
            Assert.True(hirsken.transform.position.x > 0);

            // One step after the lethal hit the Die trigger has fired. 0.6 s later XP is 535,
            // which is the 35 seen in the first fact plus 500.
            hirsken.GetComponent<EnnemySystem>().TakeDamage(30);
            EngineHost.Step();
            Assert.Equal(1, Triggers(hirsken, "Die"));
            EngineHost.Wait(0.6f);
            Assert.Equal(535, player.CurrentXp);
            // By 1.6 s the kill is counted once in both counters, and its y lies between 0 and 1,
            // down from 5. 2 s later the object is gone.
            EngineHost.Wait(1);
            Assert.Equal(1, PlayerPrefs.GetInt("EnnemiesKilled"));
            Assert.Equal(1, PlayerPrefs.GetInt("EnnemiesKilled_Hirsken"));
            Assert.InRange(hirsken.transform.position.y, 0, 1);
            EngineHost.Wait(2);
            Assert.False(hirsken);
        }

        // E9: a wuhan in sight charges at once with a pink light 1.2, gaining 5 speed a second, hurts the player 17 on contact and
        // flies back to its spot half as fast again.
        [Fact]
        public void WuhanChargesHitsAndGoesBack()
        {
            var player = Level();
            Transform spot = null;
            // The wuhan and its spot both start at (8, 2). Its collider is a trigger and its base
            // maximum speed is 6.
            var wuhan = Enemy("Wuhan", 8, 2, 30, go =>
            {
                go.GetComponent<BoxCollider2D>().isTrigger = true;
                go.GetComponent<AIPath>().maxSpeed = 6;
                var ia = go.GetComponent<WuhanIa>();
                ia.wuhanSpot = spot = Box("Wuhan Spot", "Untagged", 8, 2, 0, 0, true).transform;
                ia.playerHitEffect = EngineHost.Prefab("Wuhan Hit");
            }, Mover.Append(typeof(Light2D)).Append(typeof(WuhanIa)).ToArray());
            var light = wuhan.GetComponent<Light2D>();
            // One step in, the light already shows intensity 1.2 and the colour 255, 62, 186.
            EngineHost.Step();
            Assert.Equal(1.2f, light.intensity);
            Assert.Equal(new Color32(255, 62, 186, 255), (Color32)light.color);

            var path = wuhan.GetComponent<AIPath>();
            // At 0.6 s the speed rounds to 9, which is the base 6 plus 5 a second over 0.6 s. At
            // 0.9 s it must be above 13.
            EngineHost.Wait(0.6f);
            Assert.Equal(9f, path.velocity.magnitude, 0);
            EngineHost.Wait(0.3f);
            Assert.True(path.velocity.magnitude > 13);
            // By 1.5 s the wuhan has hit the player, leaving 100 minus 17, which is 83, and one
            // hit clone. Its target is the spot again.
            EngineHost.Wait(0.6f);
            Assert.Equal(83, player.WhatIsCurrentHealth());
            Assert.Equal(1, Count("Wuhan Hit(Clone)"));
            Assert.Same(spot, wuhan.GetComponent<AIDestinationSetter>().target);
            // Two more seconds bring it back to x 8 without hurting the player again.
            EngineHost.Wait(2);
            Assert.Equal(8f, wuhan.transform.position.x, 1);
            Assert.Equal(83, player.WhatIsCurrentHealth());
        }

        // E10: lava takes 500 health from the player who touches it.
        [Fact]
        public void LavaKillsPlayer()
        {
            var player = Level();
            // The 2 by 2 trigger is centred on the player at (0, 1), so contact starts on the
            // first step. After 500 damage the player's health reads 0.
            Box("Lava", "Untagged", 0, 1, 2, 2, true, typeof(LavaScript));
            EngineHost.Step();
            Assert.Equal(0, player.WhatIsCurrentHealth());
        }

        // E11: spikes throw the player up and aside and take their damage, with an effect and a sound; touched again after 0.2 s, again.
        [Fact]
        public void SpikesThrowPlayerAndHurtOnEachLanding()
        {
            var player = Level();
            // The 10 by 2 trigger sits around the player. It gets a 0.5 s clip and damage 10.
            var spikes = Box("Spikes", "Untagged", 0, 1, 10, 2, true, typeof(AudioSource), typeof(SpikeScript));
            spikes.GetComponent<AudioSource>().clip = new AudioClip("spikes", 0.5f);
            spikes.GetComponent<SpikeScript>().damage = 10;
            spikes.GetComponent<SpikeScript>().bulletSprite = EngineHost.Prefab("Spike Hit");
            // On the first step the player loses 10 and gets a positive x velocity. One hit clone
            // appears and the clip is playing.
            EngineHost.Step();
            Assert.Equal(90, player.WhatIsCurrentHealth());
            Assert.True(player.GetComponent<Rigidbody2D>().velocity.x > 0);
            Assert.Equal(1, Count("Spike Hit(Clone)"));
            Assert.True(spikes.GetComponent<AudioSource>().isPlaying);
            // Three steps later the player has taken no further damage and is above 1.5, thrown up
            // from 1.
            EngineHost.Step(3);
            Assert.Equal(90, player.WhatIsCurrentHealth());
            Assert.True(player.transform.position.y > 1.5f);
            // After 0.9 s the player has come back down onto the spikes and lost another 10, going
            // from 90 to 80.
            EngineHost.Wait(0.9f);
            Assert.Equal(80, player.WhatIsCurrentHealth());
        }
    }
}
