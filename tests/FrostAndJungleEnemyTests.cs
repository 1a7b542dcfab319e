using System;
using System.Linq;
using Example;
using Pathfinding;
using Sprites._Frosty.Gargoyle;
using Sprites._Frosty.Statue;
using Sprites._Frosty.Valkyrie;
using Sprites._Frosty.Warrior;
using Sprites._Jungle._Ennemies.Carnivore;
using Sprites._Jungle._Ennemies.Chasseresse;
using Sprites._Jungle._Ennemies.Scale_bird;
using Sprites._Jungle._Ennemies.Trapped_plant;
using Sprites._Main_character.Scripts;
using Sprites.Ennemies;
using Sprites.Ennemies.Compi;
using Sprites.Ennemies.Compi.attack.bullet;
using Sprites.Ennemies.Compi.attack.bullet_impact;
using Sprites.Ennemies.Harpie;
using Sprites.Ennemies.Harpie.Attack.Bomb;
using Sprites.Ennemies.Worm;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Xunit;

namespace Tests
{
    /// <summary>E12-E23: the harpie to the statue, each placed in a level next to the player.</summary>
    public class FrostAndJungleEnemyTests : GameTest
    {
        // The player stands here, away from the props the level builders leave at the origin.
        private const float X = 100;

        private static readonly Type[] Walker =
            { typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(AIPath), typeof(AIDestinationSetter), typeof(PatrolScript), typeof(EnnemySystem) };

        private static readonly Type[] Flyer =
            { typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AIPath), typeof(AIDestinationSetter), typeof(AirPatrolScript), typeof(EnnemySystem) };

        /// <summary>Loads a level past its intro (a saved game) with the player standing at (X, 1).</summary>
        private static PlayerSystem Level(string scene)
        {
            PlayerPrefs.SetInt("hasGame", 1);
            PlayerPrefs.SetFloat("PlayerY", 2400);
            Load(scene);
            var player = Find<PlayerSystem>();
            player.transform.position = new Vector3(X, 1, 0);
            EngineHost.Wait(0.5f);
            return player;
        }

        /// <summary>
        /// An enemy as its prefab holds it: tag and layer Ennemy, 100 health, the given speed, and for a walker a
        /// ground checker and a body that keeps its height; <paramref name="wire"/> sets the rest before Awake.
        /// </summary>
        private static GameObject Enemy(string name, float x, float y, float speed, Action<GameObject> wire, params Type[] scripts)
        {
            GameObject go = null;
            EngineHost.Build(() =>
            {
                go = SceneBuilders.Make(name, null, new[] { typeof(Animator), typeof(AudioSource) }.Concat(scripts).ToArray());
                go.tag = "Ennemy";
                go.layer = LayerMask.NameToLayer("Ennemy");
                go.transform.position = new Vector3(X + x, y, 0);
                if (go.GetComponent<EnnemySystem>() is { } system)
                {
                    system.maxHealth = 100;
                    system.ennemyName = name;
                    system.bloodEffect = EngineHost.Prefab("Blood", typeof(ParticleSystem));
                }

                if (go.GetComponent<PatrolScript>() is { } patrol)
                {
                    patrol.groundCheckerPosition = Child(go, "Ground Checker", 0.6f, -0.9f);
                    go.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
                }

                if (go.GetComponent<AIPath>() is { } path)
                {
                    path.maxSpeed = speed;
                }

                wire?.Invoke(go);
            });
            return go;
        }

        /// <summary>A trigger box under the object: the hitbox its trigger messages come from.</summary>
        private static void Hitbox(GameObject go, float width, float height)
        {
            var box = Child(go, "Hitbox", 0, 0, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(width, height);
        }

        private static GameObject Wall(float x, float y, float height = 4)
        {
            var wall = SceneBuilders.Make("Wall", null, typeof(BoxCollider2D));
            wall.tag = "Foreground";
            wall.layer = LayerMask.NameToLayer("Foreground");
            wall.transform.position = new Vector3(X + x, y, 0);
            wall.GetComponent<BoxCollider2D>().size = new Vector2(1, height);
            return wall;
        }

        /// <summary>A moving prefab with a trigger circle (bullets, bombs, missiles).</summary>
        private static GameObject Shot(string name, params Type[] scripts)
        {
            var shot = EngineHost.Prefab(name, new[] { typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer), typeof(AudioSource) }.Concat(scripts).ToArray());
            shot.GetComponent<Rigidbody2D>().gravityScale = 0;
            shot.GetComponent<CircleCollider2D>().isTrigger = true;
            shot.GetComponent<CircleCollider2D>().radius = 0.25f;
            return shot;
        }

        private static GameObject Effect() => EngineHost.Prefab("Impact", typeof(ParticleSystem));

        private static string[] Texts() => UnityEngine.Object.FindObjectsOfType<TextMeshPro>().Select(t => t.text).ToArray();

        private static int Clones(string name) => UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name + "(Clone)");

        private static GameObject Harpie(GameObject bomb, float x, float y = 6) => Enemy("Harpie", x, y, 8, go =>
        {
            go.GetComponent<Rigidbody2D>().gravityScale = 0;
            go.GetComponent<HarpieIa>().bulletSprite = bomb;
            go.GetComponent<HarpieIa>().bulletPosition = Child(go, "Bomb Position", 0, -1);
        }, Flyer.Append(typeof(HarpieIa)).ToArray());

        private static GameObject Bomb()
        {
            var bomb = Shot("Bomb", typeof(HarpieBombScript));
            var script = bomb.GetComponent<HarpieBombScript>();
            script.damage = 20;
            script.impactEffect = script.playerImpactEffect = Effect();
            script.impactTransform = bomb.transform;
            return bomb;
        }

        // E12: the harpie flies to 5 above the player and drops a bomb on them.
        [Fact]
        public void HarpieHoversOverThePlayerAndItsBombHurts()
        {
            var player = Level("0 - Beginning");
            var harpie = Harpie(Bomb(), 20);
            EngineHost.Wait(3);
            Assert.Equal(new Vector3(X, 6, 0), harpie.transform.position);
            Assert.True(harpie.GetComponent<Animator>().GetBool("Attack"));

            EngineHost.Wait(1);
            Assert.Equal(80, player.WhatIsCurrentHealth());
        }

        // E12: a bomb hurts an enemy only once armed, and bursts on the ground; a harpie killed 25 up and far away falls, lies
        // still where it lands, counts once and is gone.
        [Fact]
        public void BombArmsBeforeHurtingEnemiesAndADeadHarpieFalls()
        {
            Level("0 - Beginning");
            var target = Enemy("Target", -10, 1, 0, null, typeof(BoxCollider2D), typeof(EnnemySystem));
            var bomb = Bomb();
            var unarmed = UnityEngine.Object.Instantiate(bomb, new Vector3(X - 10, 2, 0), Quaternion.identity);
            UnityEngine.Object.Instantiate(bomb, new Vector3(X - 10, 25, 0), Quaternion.identity);
            EngineHost.Wait(3);
            Assert.Equal(75, target.GetComponent<EnnemySystem>().WhatIsCurrentHealth());
            Assert.False(unarmed);

            var harpie = Harpie(Bomb(), 60, 25);
            harpie.GetComponent<EnnemySystem>().TakeDamage(100);
            EngineHost.Wait(3);
            var landed = harpie.transform.position.y;
            Assert.True(landed < 3);
            EngineHost.Wait(0.3f);
            Assert.Equal((Vector2.zero, landed), (harpie.GetComponent<Rigidbody2D>().velocity, harpie.transform.position.y));
            EngineHost.Wait(0.7f);
            Assert.False(harpie);
            Assert.Equal(1, PlayerPrefs.GetInt("EnnemiesKilled"));
        }

        // E13: the compi shoots on sight; the bullet hurts and leaves an impact that ends after one loop.
        [Fact]
        public void CompiBulletHurtsThePlayerAndLeavesAnImpact()
        {
            var player = Level("1 - Dusty Desert");
            var impact = EngineHost.Prefab("Impact", typeof(Animator), typeof(BulletImpactScript));
            Child(impact, "Impact Light", 0, 0, typeof(Light2D));
            var bullet = Shot("Bullet", typeof(BulletScript));
            bullet.GetComponent<BulletScript>().damage = 15;
            bullet.GetComponent<BulletScript>().impactEffect = impact;
            var compi = Enemy("Compi", 10, 1, 3, go =>
            {
                go.GetComponent<CompiIa>().startTimeBetweenAttack = 3;
                go.GetComponent<CompiIa>().bulletSprite = bullet;
                go.GetComponent<CompiIa>().bulletTransform = Child(go, "Gun", 0.5f, 0);
            }, Walker.Append(typeof(CompiIa)).ToArray());
            EngineHost.Wait(1.5f);
            Assert.Equal(1, Triggers(compi, "isAttacking"));
            Assert.Equal(85, player.WhatIsCurrentHealth());
            Assert.Equal((0, 1), (Clones("Bullet"), Clones("Impact")));

            EngineHost.Wait(1);
            Assert.Equal(0, Clones("Impact"));
        }

        // E13: out of sight the compi holds fire, then after 10 s shows "?" and patrols; beyond 100 it does nothing.
        [Fact]
        public void CompiOutOfSightPatrolsAndFarAwayStaysStill()
        {
            Level("1 - Dusty Desert");
            Wall(5, 2);
            Type[] compi = Walker.Append(typeof(CompiIa)).ToArray();
            var hidden = Enemy("Compi", 10, 1, 3, go => go.GetComponent<CompiIa>().bulletTransform = go.transform, compi);
            var far = Enemy("Far Compi", -120, 1, 3, go => go.GetComponent<CompiIa>().bulletTransform = go.transform, compi);
            EngineHost.Wait(9.5f);
            Assert.False(hidden.GetComponent<PatrolScript>().enabled);

            EngineHost.Wait(1);
            Assert.Contains("?", Texts());
            Assert.True(hidden.GetComponent<PatrolScript>().enabled);
            Assert.Equal(0, Triggers(hidden, "isAttacking") + Triggers(far, "isAttacking"));
            Assert.Equal(X - 120, far.transform.position.x);
        }

        // E14: the worm's segments trail its head, and its lunge bites the player.
        [Fact]
        public void WormSegmentsTrailAndItsLungeBites()
        {
            var player = Level("1 - Dusty Desert");
            var worm = Enemy("Worm", 7, 1, 1, go =>
            {
                go.GetComponent<CircleCollider2D>().isTrigger = true;
                var ia = go.GetComponent<WormIa>();
                ia.parent = SceneBuilders.Make("Worm Parent", null);
                ia.parent.transform.position = go.transform.position;
                ia.body = Child(ia.parent, "Worm Body", 1, 0, typeof(Light2D)).gameObject;
                ia.rear = Child(ia.parent, "Worm Rear", 2, 0, typeof(Light2D)).gameObject;
            }, typeof(CircleCollider2D), typeof(SpriteRenderer), typeof(Light2D), typeof(AIPath), typeof(AIDestinationSetter),
                typeof(EnnemySystem), typeof(WormIa));
            var ia = worm.GetComponent<WormIa>();
            EngineHost.Wait(5);
            Assert.True(worm.transform.position.x < ia.body.transform.position.x);
            Assert.True(ia.body.transform.position.x < ia.rear.transform.position.x);

            EngineHost.Wait(0.5f);
            Assert.Equal(75, player.WhatIsCurrentHealth());
        }

        // E15: the sleepy enemy wakes near the player, bites once, and sleeps for 3 s.
        [Fact]
        public void SleepyEnemyWakesBitesAndSleeps()
        {
            var player = Level("1 - Dusty Desert");
            var sleepy = Enemy("Sleepy", 7, 1, 3, go => go.GetComponent<BoxCollider2D>().isTrigger = true,
                typeof(CircleCollider2D), typeof(BoxCollider2D), typeof(AIPath), typeof(AIDestinationSetter), typeof(Sleepy_IA));
            var animator = sleepy.GetComponent<Animator>();
            EngineHost.Wait(1.5f);
            Assert.True(animator.GetBool("Wake"));
            Assert.False(sleepy.GetComponent<CircleCollider2D>().isTrigger);
            Assert.True(sleepy.transform.position.x < X + 7);

            EngineHost.Wait(0.5f);
            Assert.Equal(70, player.WhatIsCurrentHealth());
            Assert.False(animator.GetBool("Wake"));
            EngineHost.Wait(2.5f);
            Assert.False(animator.GetBool("Wake"));
            EngineHost.Wait(0.5f);
            Assert.True(animator.GetBool("Wake"));
        }

        // E16: the scale bird follows 5 above the player and shoots; killed, it shoots no more, falls to the ground and counts
        // as a kill of its kind.
        [Fact]
        public void ScaleBirdShootsThenFallsWhenKilled()
        {
            Level("2 - New Jungle");
            var bird = Enemy("Scale bird", 20, 8, 8, go =>
            {
                go.GetComponent<Rigidbody2D>().gravityScale = 0;
                go.GetComponent<CircleCollider2D>().isTrigger = true;
                go.GetComponent<ScaleBirdIa>().bulletSprite = EngineHost.Prefab("Scale", typeof(SpriteRenderer));
                go.GetComponent<ScaleBirdIa>().bulletPosition = go.transform;
            }, Flyer.Append(typeof(ScaleBirdIa)).ToArray());
            EngineHost.Wait(1.5f);
            Assert.True(bird.GetComponent<Animator>().GetBool("Attack"));
            EngineHost.Wait(1.5f);
            Assert.Equal(new Vector3(X, 6, 0), bird.transform.position);
            Assert.Equal(1, Clones("Scale"));

            bird.GetComponent<EnnemySystem>().TakeDamage(100);
            EngineHost.Wait(1.6f);
            Assert.Equal(1, PlayerPrefs.GetInt("EnnemiesKilled_Scale bird"));
            Assert.InRange(bird.transform.position.y, 0, 1);
            // Dead, it winds up no more attacks.
            for (var t = 0f; t < 2; t += EngineHost.FrameTime)
            {
                Assert.False(bird && bird.GetComponent<Animator>().GetBool("Attack"));
                EngineHost.Step();
            }

            Assert.False(bird);
            Assert.Equal(1, PlayerPrefs.GetInt("EnnemiesKilled"));
        }

        private static GameObject Huntress() => Enemy("Huntress", 10, 1, 5, go =>
        {
            go.GetComponent<BoxCollider2D>().size = new Vector2(1, 2);
            go.GetComponent<Rigidbody2D>().mass = 2;
            Hitbox(go, 1.8f, 1.8f);
        }, Walker.Append(typeof(ChasseresseIaScript)).ToArray());

        // E17: the huntress chases the player, then her backflip lands on them.
        [Fact]
        public void HuntressChasesThenBackflipsOntoThePlayer()
        {
            var player = Level("2 - New Jungle");
            var huntress = Huntress();
            EngineHost.Wait(2.5f);
            Assert.Equal(new Vector3(X, 1, 0), huntress.transform.position);

            EngineHost.Wait(7);
            Assert.Equal(1, Triggers(huntress, "Backflip"));
            Assert.Equal(77, player.WhatIsCurrentHealth());
        }

        // E17: a wall within 3 behind her stops the backflip, one further does not; while attacking she takes no damage.
        [Fact]
        public void HuntressBackflipNeedsThreeClearUnitsAndSheIsUnhurtMeanwhile()
        {
            Level("2 - New Jungle");
            var wall = Wall(-3, 2);
            var huntress = Huntress();
            EngineHost.Wait(20);
            Assert.Equal(0, Triggers(huntress, "Jump"));

            wall.transform.position = new Vector3(X - 4, 2, 0);
            while (Triggers(huntress, "Jump") == 0 && Time.time < 60)
            {
                EngineHost.Step();
            }

            Assert.Equal(1, Triggers(huntress, "Jump"));
            huntress.GetComponent<EnnemySystem>().TakeDamage(30);
            Assert.Equal(100, huntress.GetComponent<EnnemySystem>().WhatIsCurrentHealth());
        }

        // E17: a failed ground check (a wall within 1.5) turns her around 2 s later, and back after the next one.
        [Fact]
        public void HuntressTurnsAroundAfterAFailedGroundCheck()
        {
            Level("2 - New Jungle");
            var huntress = Enemy("Huntress", 150, 1, 5, null, Walker.Append(typeof(ChasseresseIaScript)).ToArray());
            var wall = Wall(0, 50);
            foreach (var facing in new[] { 180, 0 })
            {
                wall.transform.position = new Vector3(X + 148.8f, 1, 0);
                EngineHost.Step();
                wall.transform.position = new Vector3(X, 50, 0);
                EngineHost.Wait(2);
                Assert.Equal(facing, huntress.transform.eulerAngles.y, 1);
            }
        }

        // E18: the carnivore faces the player, bites after its cooldown and poisons a close player.
        [Fact]
        public void CarnivoreFacesBitesAndPoisons()
        {
            var player = Level("2 - New Jungle");
            var plant = Enemy("Carnivore", -4, 1, 0, null, typeof(EnnemySystem), typeof(CarnivoreIa));
            EngineHost.Wait(4.5f);
            Assert.True(plant.transform.localScale.x < 0);
            Assert.Equal(1, Triggers(plant, "Attack"));
            Assert.Equal(94, player.WhatIsCurrentHealth());
        }

        // E19: the trapped plant opens, the player inside takes 200, and it closes 2 s later.
        [Fact]
        public void TrappedPlantOpensOnThePlayerAndCloses()
        {
            var player = Level("2 - New Jungle");
            var plant = Enemy("Trapped Plant", 0, 1, 0, go =>
            {
                go.GetComponent<TrappedPlantIa>().mainCollider = go.GetComponent<BoxCollider2D>();
                go.GetComponent<BoxCollider2D>().size = new Vector2(2, 2);
            }, typeof(BoxCollider2D), typeof(TrappedPlantIa));
            EngineHost.Wait(3.5f);
            Assert.Equal(1, Triggers(plant, "Open"));
            Assert.True(plant.GetComponent<BoxCollider2D>().isTrigger);
            Assert.Equal(0, player.WhatIsCurrentHealth());

            // The player's death slows time to 0.3: the 2 s bite lasts longer.
            EngineHost.Wait(7);
            Assert.Equal(1, Triggers(plant, "Close"));
            Assert.False(plant.GetComponent<BoxCollider2D>().isTrigger);
        }

        private static GameObject Valkyrie(float x) => Enemy("Valkyrie", x, 1, 5, go =>
        {
            Hitbox(go, 2, 2);
            go.GetComponent<ValkyrieIa>().arrowsCheckerPos = go.transform;
            go.GetComponent<ValkyrieIa>().arrowsLayer = LayerMask.GetMask("Arrow");
        }, Walker.Append(typeof(ValkyrieIa)).ToArray());

        // E20: the valkyrie shows "!" on sight, chases and strikes for 27, then waits 4-6 s before the next strike, even
        // with the player's back to a wall.
        [Fact]
        public void ValkyrieSpotsChasesAndStrikes()
        {
            var player = Level("4 - Frosty Falls");
            Wall(-1.5f, 2);
            var valkyrie = Valkyrie(10);
            EngineHost.Wait(0.5f);
            Assert.Contains("!", Texts());
            Assert.Equal(1, Triggers(valkyrie, "Attack"));

            while (player.WhatIsCurrentHealth() == 100 && Time.time < 10)
            {
                EngineHost.Step();
            }

            Assert.Equal(73, player.WhatIsCurrentHealth());
            EngineHost.Wait(3.9f);
            Assert.Equal(73, player.WhatIsCurrentHealth());
            EngineHost.Wait(2.2f);
            Assert.Equal(46, player.WhatIsCurrentHealth());
        }

        // E20: the player's arrow coming within 4 raises her shield, and its hit shows "!" only; then a blow hurts her.
        [Fact]
        public void ValkyrieShieldStopsThePlayersArrow()
        {
            PlayerPrefs.SetInt("arrows", 1);
            Level("4 - Frosty Falls");
            var valkyrie = Valkyrie(14);
            var system = valkyrie.GetComponent<EnnemySystem>();
            EngineHost.Wait(2);
            EngineHost.PressAction("Bow");
            EngineHost.Wait(0.45f);
            Assert.True(valkyrie.GetComponent<Animator>().GetBool("Protect"));
            EngineHost.Wait(0.2f);
            Assert.Equal(100, system.WhatIsCurrentHealth());
            Assert.Contains("!", Texts());

            EngineHost.Wait(1);
            Assert.False(valkyrie.GetComponent<Animator>().GetBool("Protect"));
            EngineHost.PressAction("Attack");
            EngineHost.Step();
            Assert.Equal(80, system.WhatIsCurrentHealth());
        }

        // E21: the gargoyle fires at its reload time, with a sound, and the missile flies to the player and hurts.
        [Fact]
        public void GargoyleMissileFliesToThePlayerAndHurts()
        {
            var player = Level("4 - Frosty Falls");
            var missile = Shot("Missile", typeof(GargoyleMissileScript));
            missile.GetComponent<GargoyleMissileScript>().impactEffect = Effect();
            var gargoyle = Enemy("Gargoyle", -10, 1, 0, go =>
            {
                go.GetComponent<AudioSource>().clip = new AudioClip("shot", 2);
                go.GetComponent<GargoyleIa>().missile = missile;
                go.GetComponent<GargoyleIa>().missilePos = Child(go, "Missile Position", 1, 0);
                go.GetComponent<GargoyleIa>().reloadTime = 3;
            }, typeof(EnnemySystem), typeof(GargoyleIa));
            EngineHost.Wait(3.1f);
            Assert.Equal(1, Clones("Missile"));
            Assert.True(gargoyle.GetComponent<AudioSource>().isPlaying);

            EngineHost.Wait(0.8f);
            Assert.Equal(79, player.WhatIsCurrentHealth());
            Assert.Equal(0, Clones("Missile"));
        }

        // E21: a gargoyle missile gives an enemy half its damage and ends on a wall, short of the player.
        [Fact]
        public void GargoyleMissileHalvesOnEnemiesAndEndsOnWalls()
        {
            var player = Level("4 - Frosty Falls");
            var missile = Shot("Missile", typeof(GargoyleMissileScript));
            missile.GetComponent<GargoyleMissileScript>().impactEffect = Effect();
            var target = Enemy("Target", 6, 1, 0, null, typeof(BoxCollider2D), typeof(EnnemySystem));
            Wall(-6, 1);
            UnityEngine.Object.Instantiate(missile, new Vector3(X + 10, 1, 0), Quaternion.identity);
            UnityEngine.Object.Instantiate(missile, new Vector3(X - 10, 1, 0), Quaternion.identity);
            EngineHost.Wait(1);
            Assert.Equal(90, target.GetComponent<EnnemySystem>().WhatIsCurrentHealth());
            Assert.Equal(0, Clones("Missile"));
            Assert.Equal(100, player.WhatIsCurrentHealth());
        }

        // E22: the warrior spots the player, strikes for 24 and throws them, then waits 4-6 s before the next strike.
        [Fact]
        public void WarriorStrikesAndGrabsThePlayer()
        {
            var player = Level("4 - Frosty Falls");
            var warrior = Enemy("Warrior", 10, 1, 5, go => Hitbox(go, 2, 2), Walker.Append(typeof(WarriorIa)).ToArray());
            EngineHost.Wait(0.5f);
            Assert.Contains("!", Texts());
            Assert.False(warrior.GetComponent<PatrolScript>().enabled);

            while (player.WhatIsCurrentHealth() == 100 && Time.time < 10)
            {
                EngineHost.Step();
            }

            Assert.Equal(76, player.WhatIsCurrentHealth());
            Assert.True(player.IsGrabbed);
            // The strike that grabbed lands in its wind-up: its swing still plays, and no other before 4 s.
            var attacks = Triggers(warrior, "Attack");
            EngineHost.Wait(3.9f);
            Assert.Equal(attacks + 1, Triggers(warrior, "Attack"));
        }

        // E20, E22: hit while it chases, the valkyrie or the warrior stands still through its "Hit" state.
        [Fact]
        public void ValkyrieAndWarriorStandStillWhileHit()
        {
            Level("4 - Frosty Falls");
            var enemies = new[] { Valkyrie(-14), Enemy("Warrior", 14, 1, 5, go => Hitbox(go, 2, 2), Walker.Append(typeof(WarriorIa)).ToArray()) };
            EngineHost.Wait(1.5f);
            foreach (var enemy in enemies)
            {
                Assert.InRange(Math.Abs(enemy.transform.position.x - X), 10, 13.5f);
                EngineHost.AddTransition(enemy.GetComponent<Animator>(), "Hit", "Hit");
                enemy.GetComponent<EnnemySystem>().TakeDamage(10);
            }

            // The animator enters "Hit" at the end of the next frame.
            EngineHost.Step(2);
            var positions = enemies.Select(enemy => enemy.transform.position).ToArray();
            EngineHost.Wait(0.5f);
            Assert.Equal(positions, enemies.Select(enemy => enemy.transform.position));
        }

        // E23: the statue wakes with "!" when the player comes within 10, and its missile hurts.
        [Fact]
        public void StatueWakesAndItsMissileHurts()
        {
            var player = Level("4 - Frosty Falls");
            var missile = Shot("Statue Missile", typeof(Light2D), typeof(StatueMissileScript));
            missile.GetComponent<StatueMissileScript>().impactEffect = Effect();
            var statue = Enemy("Statue", 8, 1, 3, go =>
            {
                go.GetComponent<StatueIa>().missileSprite = missile;
                go.GetComponent<StatueIa>().missileTransform = Child(go, "Missile Position", 0.5f, 0);
            }, Walker.Append(typeof(StatueIa)).ToArray());
            EngineHost.Wait(0.5f);
            Assert.Equal(1, Triggers(statue, "Activate"));
            Assert.Contains("!", Texts());

            EngineHost.Wait(1);
            Assert.Equal(75, player.WhatIsCurrentHealth());
        }
    }
}
