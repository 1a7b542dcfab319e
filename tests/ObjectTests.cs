using System;
using System.Linq;
using Cinemachine;
using Pathfinding;
using Scenes.History;
using Scenes.History.Music;
using Sprites._Arena.Door_Opener;
using Sprites._Frosty.Frost_Lever;
using Sprites._Jungle.Button;
using Sprites._Main_character.Bow.Arrow;
using Sprites._Main_character.Controller_scripts.Scripts.Player;
using Sprites._Main_character.Scripts;
using Sprites.Ennemies;
using Sprites.Ennemies.Running_Blade;
using Sprites.Objects;
using Sprites.Objects.Bomb;
using Sprites.Objects.Box.Breakable;
using Sprites.Objects.Button;
using Sprites.Objects.Conveyer;
using Sprites.Objects.Door1;
using Sprites.Objects.Ikea;
using Sprites.Objects.Lever;
using Sprites.Objects.Light_indicator;
using Sprites.Objects.Pressure_Plate;
using Sprites.Objects.Prise;
using UI_Elements.HUD;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ObjectTests : GameTest
    {
        private static GameObject Player => Find<PlayerSystem>().gameObject;

        private static PlayerSystem System => Find<PlayerSystem>();

        private static GameObject Help => Find<HudScript>().helpObject;

        private static float Shake => Find<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain;

        private static string State(GameObject go) =>
            new[] { "Open", "Closed", "Idle" }.First(go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName);

        private static bool Solid(GameObject go) => go.GetComponent<BoxCollider2D>().enabled;

        /// <summary>Loads a level with the player standing at (0, 1), past the level start overview.</summary>
        private static void LoadLevel(string level = "1 - Dusty Desert")
        {
            PlayerPrefs.SetFloat("PlayerY", 1);
            Load(level);
            EngineHost.Wait(2.5f);
        }

        private static T Build<T>(Func<T> block)
        {
            var made = default(T);
            EngineHost.Build(() => made = block());
            EngineHost.Step();
            return made;
        }

        /// <summary>A door: its controller goes to "Open" on the Open trigger and to "Closed" on Closing.</summary>
        private static GameObject Door(string name, float x) => Build(() =>
        {
            var door = new GameObject(name, typeof(Animator), typeof(BoxCollider2D));
            door.transform.position = new Vector3(x, 1, 0);
            EngineHost.AddTransition(door.GetComponent<Animator>(), "Open", "Open");
            EngineHost.AddTransition(door.GetComponent<Animator>(), "Closing", "Closed");
            return door;
        });

        /// <summary>A trigger holding the script under test (with an Animator), wired before its Awake.</summary>
        private static T Place<T>(float x, float y, Action<T> wire, float width = 1, float height = 1) where T : Component =>
            Build(() =>
            {
                var go = new GameObject(typeof(T).Name, typeof(BoxCollider2D), typeof(Animator), typeof(T));
                go.transform.position = new Vector3(x, y, 0);
                go.GetComponent<BoxCollider2D>().isTrigger = true;
                go.GetComponent<BoxCollider2D>().size = new Vector2(width, height);
                wire(go.GetComponent<T>());
                return go.GetComponent<T>();
            });

        private static void MovePlayer(float x, int frames = 1)
        {
            Player.transform.position = new Vector3(x, 1, 0);
            EngineHost.Step(frames);
        }

        private static void Press(string action)
        {
            EngineHost.PressAction(action);
            EngineHost.Step(2);
        }

        private static GameObject BombPrefab()
        {
            var bomb = EngineHost.Prefab("Bomb", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer),
                typeof(AudioSource), typeof(BombScript));
            bomb.GetComponent<CircleCollider2D>().isTrigger = true;
            bomb.GetComponent<AudioSource>().clip = new AudioClip("explosion", 1);
            bomb.GetComponent<BombScript>().explosionParticle = EngineHost.Prefab("Explosion", typeof(ParticleSystem));
            return bomb;
        }

        private static GameObject[] Bombs(params float[] xs) =>
            Build(() => xs.Select(x => Object.Instantiate(BombPrefab(), new Vector3(x, 4, 0), Quaternion.identity)).ToArray());

        // O1: a timed lever shows its help, opens and counts the doors it controls, near or far, then closes them after its
        // time for reuse.
        [Fact]
        public void TimedLeverOpensDoorsThenClosesThemAfterItsTime()
        {
            LoadLevel();
            var door = Door("Door", 15);
            var crate = Door("Crate", 20);
            var near = Door("Door", 5);
            var lever = Place<SimpleLeverScript>(0, 1, l => (l.objectsToControl, l.time) = (new[] { door, crate, near }, 3));
            Assert.Equal(1, Triggers(Help, "Open"));
            Assert.Equal("<sprite index=55>  use", Help.GetComponent<TMPro.TMP_Text>().text);

            Press("Attack");
            Assert.Equal("Open", State(door));
            Assert.False(Solid(door));
            Assert.Equal("Idle", State(crate));
            Assert.Equal(1, Triggers(lever.gameObject, "Use"));
            Assert.Equal(270, FindObject("Indicator Arrow(Clone)").transform.eulerAngles.z, 1);
            Assert.Equal("Open", State(near));
            Assert.Equal("opened 2 doors/trapdoors for 3 seconds", Find<HudScript>().messageBox.GetComponent<TMPro.TMP_Text>().text);

            EngineHost.Wait(3);
            Assert.Equal("Closed", State(door));
            Assert.True(Solid(door));
            Assert.Equal(1, Triggers(lever.gameObject, "Reuse"));
            Press("Attack");
            Assert.Equal("Open", State(door));
        }

        // O1: an untimed lever fires its event, 2 s later gives 10 XP and removes its doors, and stays used, help and all.
        [Fact]
        public void UntimedLeverRemovesDoorsAndStaysUsed()
        {
            LoadLevel();
            var fired = 0;
            var door = Door("Trapdoor", 3);
            var lever = Place<SimpleLeverScript>(0, 1, l =>
            {
                l.objectsToControl = new[] { door };
                l.eventToTrigger.AddListener(() => fired++);
            });
            Press("Attack");
            Assert.Equal(1, fired);
            EngineHost.Wait(2);
            Assert.True(door == null);
            Assert.Equal(10, System.CurrentXp);

            MovePlayer(10);
            MovePlayer(0);
            Press("Attack");
            Assert.Equal(1, Triggers(Help, "Open"));
            Assert.Equal(1, fired);
            Assert.Equal(1, Triggers(lever.gameObject, "Use"));
        }

        // O2: a reversed lever opens its doors at once and shows its help, then closes them for good: event, then the doors go
        // after 2 s.
        [Fact]
        public void ReversedLeverClosesOpenDoorsForGood()
        {
            LoadLevel();
            var fired = 0;
            var door = Door("Trapdoor", -3);
            var lever = Place<SimpleReversedLever>(0, 1, l =>
            {
                l.objectsToControl = new[] { door };
                l.eventToTrigger.AddListener(() => fired++);
            });
            Assert.Equal("Open", State(door));
            Assert.False(Solid(door));
            Assert.Equal(1, Triggers(Help, "Open"));

            Press("Attack");
            Assert.Equal("Closed", State(door));
            Assert.True(Solid(door));
            Assert.Equal(1, Triggers(lever.gameObject, "Use"));
            Assert.Equal(1, fired);
            EngineHost.Wait(2);
            Assert.True(door == null);
        }

        // O3: a button does nothing when walked on, opens and counts its doors when landed on from a jump, and 2 s later
        // gives 10 XP.
        [Fact]
        public void ButtonOpensDoorsWhenJumpedOn()
        {
            LoadLevel();
            var fired = 0;
            var door = Door("Door", -4);
            var other = Door("Door", 4);
            var button = Place<SimpleButtonScript>(0, 0.25f, b =>
            {
                b.objectsToControl = new[] { door, other };
                b.eventToTrigger.AddListener(() => fired++);
            }, 1, 0.5f);
            Assert.Equal(0, Triggers(button.gameObject, "Press"));

            EngineHost.PressAction("Jump");
            EngineHost.Wait(1.5f);
            Assert.Equal(1, Triggers(button.gameObject, "Press"));
            Assert.Equal(1, fired);
            Assert.Equal("Open", State(door));
            Assert.False(Solid(door));
            Assert.Equal("opened 2 doors/trapdoors ", Find<HudScript>().messageBox.GetComponent<TMPro.TMP_Text>().text);
            EngineHost.Wait(2);
            Assert.True(door == null && other == null);
            Assert.Equal(10, System.CurrentXp);
        }

        // O4: a switch opens the doors flagged open at start, and each use toggles every door; uses within 2 s are ignored.
        [Fact]
        public void SwitchTogglesEveryDoor()
        {
            LoadLevel();
            var open = Door("Door A", 5);
            var closed = Door("Door B", 6);
            var lever = Place<SimpleSwitchScript>(0, 1, l => (l.objectsToControl, l.objectsState) = (new[] { open, closed }, new[] { true, false }));
            EngineHost.Step();
            Assert.Equal("Open", State(open));
            Assert.False(Solid(open));
            Assert.Equal("Idle", State(closed));

            Press("Attack");
            Assert.Equal("Closed", State(open));
            Assert.True(Solid(open));
            Assert.Equal("Open", State(closed));
            Assert.False(Solid(closed));
            Press("Attack");
            Assert.Equal("Closed", State(open));
            EngineHost.Wait(2);
            Press("Attack");
            Assert.Equal("Open", State(open));
            Assert.Equal("Closed", State(closed));
            Assert.Equal(2, Triggers(lever.gameObject, "Use"));
        }

        // O5: a pressure plate holds its doors open while the player stands on it, and closes them when the player walks off.
        [Fact]
        public void PressurePlateOpensDoorsWhilePlayerStandsOnIt()
        {
            LoadLevel();
            var door = Door("Door", 30);
            var plate = Place<SimplePressurePlateScript>(0, 0.25f, p => p.objectsToControl = new[] { door }, 1, 0.5f);
            Assert.True(plate.GetComponent<Animator>().GetBool("Active"));
            Assert.Equal("Open", State(door));
            Assert.False(Solid(door));

            EngineHost.SetAxis("Horizontal Move", 1);
            EngineHost.Wait(1);
            EngineHost.SetAxis("Horizontal Move", 0);
            Assert.False(plate.GetComponent<Animator>().GetBool("Active"));
            Assert.Equal("Closed", State(door));
            Assert.True(Solid(door));
        }

        // O5: a mobile box keeps the plate down after the player leaves. The player's arrow lodged in a plate holds its doors
        // open while it stays, 35 s, whether the plate (left) or the arrow (right) was there first; then the plate goes off.
        [Fact]
        public void PressurePlateCountsBoxesAndLodgesArrows()
        {
            PlayerPrefs.SetInt("arrows", 2);
            LoadLevel();
            var door = Door("Door", 30);
            Place<SimplePressurePlateScript>(0, 0.5f, p => p.objectsToControl = new[] { door });
            var box = Door("Mobile box", 0.5f);
            box.AddComponent<Rigidbody2D>();
            MovePlayer(10, 2);
            Assert.Equal("Open", State(door));
            box.transform.position = new Vector3(-10, 0.5f, 0);
            EngineHost.Step(2);
            Assert.Equal("Closed", State(door));

            var left = Door("Door", 40);
            Place<SimplePressurePlateScript>(20, 1.2f, p => (p.name, p.objectsToControl) = ("Pressure Plate", new[] { left }));
            Press("Bow");
            EngineHost.Wait(1);
            Assert.Equal("Open", State(left));
            var right = Door("Door", 50);
            Press("Bow");
            EngineHost.Wait(0.35f);
            var arrow = Object.FindObjectsOfType<ArrowScript>().Single(a => a.CanMove);
            Place<SimplePressurePlateScript>(arrow.transform.position.x + 3, 1.2f,
                p => (p.name, p.objectsToControl) = ("Pressure Plate", new[] { right }));
            EngineHost.Wait(0.5f);
            Assert.Equal(("Open", "Open"), (State(left), State(right)));
            EngineHost.Wait(33);
            Assert.Equal(("Open", "Open", 2), (State(left), State(right), Object.FindObjectsOfType<ArrowScript>().Length));
            EngineHost.Wait(2.5f);
            Assert.Equal(("Closed", "Closed", 0), (State(left), State(right), Object.FindObjectsOfType<ArrowScript>().Length));
        }

        // O6: a bomb breaks a box: the box goes dark at once, and once its particles end the camera shakes and the box goes.
        [Fact]
        public void BombBreaksBox()
        {
            LoadLevel();
            var box = Place<BreakableBoxScript>(20, 0.5f, b =>
            {
                b.GetComponent<BoxCollider2D>().isTrigger = false;
                b.gameObject.AddComponent<SpriteRenderer>();
                b.gameObject.AddComponent<Light2D>();
                b.explosionParticle = new GameObject("Box Particles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            }).gameObject;
            Bombs(20);
            EngineHost.Wait(1);
            Assert.False(box.GetComponent<SpriteRenderer>().enabled || Solid(box) || box.GetComponent<Light2D>().enabled);
            Assert.True(box.GetComponent<BreakableBoxScript>().explosionParticle.isPlaying);
            Assert.Equal(0, Shake);

            EngineHost.Wait(0.8f);
            Assert.True(box == null);
            Assert.Equal(2.5f, Shake);
            EngineHost.Wait(0.5f);
            Assert.Equal(0, Shake);
        }

        // O7: a generator drops a bomb each delay while the player is within 100; a bomb hurts the player once, then goes.
        [Fact]
        public void BombGeneratorDropsBombsThatHurtThePlayer()
        {
            LoadLevel();
            var generator = Place<BombGeneratorScript>(0, 8, g => (g.bomb, g.delayBetweenBombs) = (BombPrefab(), 3)).gameObject;
            EngineHost.Wait(2.9f);
            Assert.Equal(0, Triggers(generator, "Drop"));
            EngineHost.Wait(0.1f);
            Assert.Equal(1, Triggers(generator, "Drop"));
            var bomb = FindObject("Bomb(Clone)");

            EngineHost.Wait(1.5f);
            Assert.Equal(85, System.WhatIsCurrentHealth());
            Assert.False(bomb.GetComponent<SpriteRenderer>().enabled);
            EngineHost.Wait(1.2f);
            Assert.True(bomb == null);
            Assert.Equal(85, System.WhatIsCurrentHealth());
            EngineHost.Wait(0.4f);
            Assert.Equal(2, Triggers(generator, "Drop"));
        }

        // O7: a bomb hurts an enemy 45 and shakes the camera near the player, breaks on a trapdoor, and stays live on the ground.
        [Fact]
        public void BombExplodesOnEnemiesAndTrapdoorsOnly()
        {
            LoadLevel();
            var enemy = Build(() =>
            {
                var e = new GameObject("Robit", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Animator), typeof(AudioSource),
                    typeof(EnnemySystem)).GetComponent<EnnemySystem>();
                e.transform.position = new Vector3(10, 1, 0);
                e.maxHealth = 100;
                return e;
            });
            Door("Trapdoor", -10);
            var bombs = Bombs(10, -10, -20);
            while (enemy.WhatIsCurrentHealth() == 100 && Time.time < 10)
            {
                EngineHost.Step();
            }

            Assert.Equal(55, enemy.WhatIsCurrentHealth());
            Assert.Equal(2.5f, Shake);
            EngineHost.Wait(1);
            Assert.False(bombs[1].GetComponent<SpriteRenderer>().enabled);
            Assert.True(bombs[2].GetComponent<SpriteRenderer>().enabled);
            Assert.Equal(100, System.WhatIsCurrentHealth());
        }

        // O8: on a ladder, "Ladder Vertical" climbs at 10 u/s without gravity; leaving the ladder gives gravity back.
        [Fact]
        public void LadderClimbsAndLetsGoAtTheTop()
        {
            LoadLevel();
            Place<IkeaScript>(0, 4, _ => { }, 1, 8);
            var body = Player.GetComponent<Rigidbody2D>();
            EngineHost.SetAxis("Ladder Vertical", 1);
            EngineHost.Step(5);
            Assert.True(System.IsPlayerOnLadder);
            Assert.True(Player.GetComponent<Animator>().GetBool("Echelle"));
            Assert.Equal(0, body.gravityScale);
            Assert.Equal(new Vector2(0.001f, 10), body.velocity);

            EngineHost.Wait(1);
            Assert.False(System.IsPlayerOnLadder);
            Assert.Equal(4, body.gravityScale);
        }

        // O8: with the updownstone the ladder does nothing; climbing, sideways input too lets go; idle on the ladder the pose
        // freezes, and sideways input lets go.
        [Fact]
        public void LadderIgnoresUpdownstoneAndLetsGoSideways()
        {
            LoadLevel();
            Place<IkeaScript>(0, 4, _ => { }, 3, 8);
            var stones = Player.GetComponent<StoneSystem>();
            stones.CurrentStone = "updownstone";
            EngineHost.SetAxis("Ladder Vertical", 1);
            EngineHost.Step(5);
            Assert.False(System.IsPlayerOnLadder);
            stones.CurrentStone = "none";
            EngineHost.Step(5);
            Assert.True(System.IsPlayerOnLadder);
            EngineHost.SetAxis("Horizontal Move", 1);
            EngineHost.Step(2);
            Assert.False(System.IsPlayerOnLadder);
            EngineHost.SetAxis("Horizontal Move", 0);
            EngineHost.Step(5);
            Assert.True(System.IsPlayerOnLadder);
            EngineHost.SetAxis("Ladder Vertical", 0);
            EngineHost.Step(5);
            Assert.Equal(0, Player.GetComponent<Animator>().speed);
            Assert.True(System.IsPlayerOnLadder);
            EngineHost.SetAxis("Horizontal Move", 1);
            EngineHost.Step();
            Assert.False(System.IsPlayerOnLadder);
            Assert.Equal(4, Player.GetComponent<Rigidbody2D>().gravityScale);
        }

        // O9: a ledge catches a jumping player and holds him at its grip, double jump given back; "Jump" lets go.
        [Fact]
        public void LedgeHoldsPlayerUntilJump()
        {
            LoadLevel();
            Place<PriseScript>(0, 4, l =>
            {
                l.prisePos = new GameObject("Prise Position").transform;
                l.prisePos.SetParent(l.transform, false);
                l.prisePos.localPosition = new Vector3(0, -1, 0);
            });
            EngineHost.PressAction("Jump");
            EngineHost.Wait(0.5f);
            var body = Player.GetComponent<Rigidbody2D>();
            Assert.True(System.IsPlayerOnLadder);
            Assert.True(Player.GetComponent<Animator>().GetBool("Prise"));
            Assert.Equal(0, body.gravityScale);
            Assert.True(Player.GetComponent<CharacterController2D>().canDoubleJump);
            EngineHost.Wait(1);
            Assert.Equal(new Vector3(0, 3, 0), Player.transform.position);

            Press("Jump");
            Assert.False(System.IsPlayerOnLadder);
            Assert.Equal(4, body.gravityScale);
        }

        // O10: a door that opens on start is open and lets the player through from its first frame.
        [Fact]
        public void DoorOpensOnStart()
        {
            LoadLevel();
            var door = Place<OpenDoorOnStart>(3, 1, d => d.GetComponent<BoxCollider2D>().isTrigger = false).gameObject;
            Assert.Equal(1, Triggers(door, "Open"));
            Assert.False(Solid(door));
        }

        // O11: a light indicator takes its dim tint, brightens once when opened (a second open does nothing), dims when closed.
        [Fact]
        public void LightIndicatorBrightensOnceWhenOpened()
        {
            LoadLevel();
            var light = Build(() =>
            {
                var l = new GameObject("Light", typeof(Light2D), typeof(LightIndicatorScript)).GetComponent<LightIndicatorScript>();
                l.lightColor = LightIndicatorScript.Colors.Red;
                return l;
            });
            var light2D = light.GetComponent<Light2D>();
            Assert.Equal(new Color32(58, 14, 17, 255), (Color32)light2D.color);
            var lever = Place<SimpleLeverScript>(0, 1, l => (l.lightsIndicators, l.time) = (new[] { light }, 2));
            Press("Attack");
            EngineHost.Wait(1);
            Assert.InRange(light2D.intensity, 5.1f, 5.4f);
            Assert.InRange(light2D.pointLightOuterRadius, 1.7f, 1.75f);
            lever.StartCoroutine(light.OpenLight());
            EngineHost.Wait(0.5f);
            Assert.InRange(light2D.intensity, 5.1f, 5.4f);
            EngineHost.Wait(1);
            Assert.True(light2D.intensity <= 3.5f);
        }

        // O12: a conveyor carries tagged bodies 0.05 a physics step its way; untagged ones stay.
        [Fact]
        public void ConveyorCarriesPlayerNotUntagged()
        {
            LoadLevel();
            var crate = Door("Crate", -3);
            crate.AddComponent<Rigidbody2D>();
            Place<ConveyorScript>(0, 0.25f, c => c.facingRight = true, 20, 0.5f);
            EngineHost.Step(50);
            Assert.Equal(2.5f, Player.transform.position.x, 1);
            Assert.Equal(-3, crate.transform.position.x, 3);
        }

        // O13: an arena wave asks each spawner for its enemy: a clone at the spawner, a Running Blade a started boss;
        // an empty or "Default Object" slot spawns nothing.
        [Fact]
        public void SpawnerSpawnsWaveEnemyAndStartsBoss()
        {
            LoadLevel("2 - New Jungle");
            var blade = EngineHost.Prefab("Running Blade", typeof(Rigidbody2D), typeof(Animator), typeof(EnnemySystem),
                typeof(AIPath), typeof(AIDestinationSetter), typeof(RunningBladeIa));
            blade.GetComponent<RunningBladeIa>().jumpTransform = new GameObject("Jump Point").transform;
            blade.GetComponent<RunningBladeIa>().jumpTransform.SetParent(blade.transform);
            EngineHost.MakePrefab(blade);
            var slots = new[] { new[] { blade, null }, new[] { EngineHost.Prefab("Robit"), EngineHost.Prefab("Default Object") } };
            var spawners = slots.Select((s, i) => Place<EnemySpawner>(10 * i + 10, 2, e => e.enemiesToSpawn = s)).ToArray();
            var arena = Build(() => new GameObject("Arena", typeof(Level2Arena1Script)).GetComponent<Level2Arena1Script>());
            arena.spawns = spawners.Select(s => s.gameObject).ToArray();
            arena.StartArena();
            Assert.Equal(new Vector3(20, 2, 0), FindObject("Robit(Clone)").transform.position);
            var boss = FindObject("[BOSS] Running Blade(Clone)");
            Assert.Equal(new Vector3(10, 2, 0), boss.transform.position);
            EngineHost.Step();
            Assert.True(boss.GetComponent<Animator>().GetBool("Wake"));
            Assert.Equal(0, spawners[0].InstantiateEnemy(1) + spawners[1].InstantiateEnemy(1));
            Assert.Null(FindObject("Default Object(Clone)"));
        }

        // O14: an arena door opener raises its door and slides its opener 4 units over 4 s, ropes turning only meanwhile.
        [Fact]
        public void ArenaDoorOpenerRaisesDoor()
        {
            LoadLevel();
            var opener = Build(() =>
            {
                GameObject Part(string name) => new GameObject(name, typeof(Animator));
                var o = new GameObject("Door Opener", typeof(DoorOpenerScript)).GetComponent<DoorOpenerScript>();
                (o.opener, o.guard, o.door, o.poulie) = (Part("Opener"), Part("Guard"), Part("Arena Door"), Part("Poulie"));
                o.horCordes = new[] { Part("Rope 1"), Part("Rope 2"), Part("Rope 3") };
                o.vertCordes = new[] { Part("Rope 4") };
                return o;
            });
            Assert.Equal(0, opener.poulie.GetComponent<Animator>().speed);
            Place<TriggerBoxScript>(0, 1, t => t.whatToDo.AddListener(opener.OpenDoor));
            Assert.True(opener.opener.GetComponent<Animator>().GetBool("Opening"));
            Assert.Equal(1, Triggers(opener.guard, "Detect"));
            EngineHost.Wait(4.1f);
            Assert.Equal(4, opener.door.transform.position.y, 1);
            Assert.Equal(4, opener.opener.transform.position.x, 1);
            Assert.Equal(new[] { 0f, 2, 4 }, opener.horCordes.Select(r => (float)Math.Round(r.transform.position.x, 1)));
            Assert.False(opener.opener.GetComponent<Animator>().GetBool("Opening"));
            Assert.Equal(0, opener.horCordes[0].GetComponent<Animator>().speed);
        }

        // O15: the off-screen arrow shows the sprite for where it is from the player, mirrored to the right, kept upright.
        [Fact]
        public void IndicatorArrowPointsFromPlayer()
        {
            LoadLevel();
            var arrow = Build(() => Object.Instantiate(Find<GameManager>().indicatorArrow, new Vector3(5, 1, 0),
                Quaternion.Euler(0, 0, 270)));
            var sprite = arrow.GetComponentInChildren<SpriteRenderer>();
            Assert.Equal("indicator 2", sprite.sprite.name);
            Assert.True(sprite.flipX);
            Assert.True(Math.Abs(sprite.transform.rotation.z) < 0.01f);
            foreach (var (x, y, index) in new[] { (-5f, 6f, 1), (0f, 6f, 0), (0f, -4f, 4), (1f, 2f, 4), (-5f, -4f, 3) })
            {
                arrow.transform.position = new Vector3(x, y, 0);
                EngineHost.Step();
                Assert.Equal("indicator " + index, sprite.sprite.name);
                Assert.False(sprite.flipX);
            }
        }

        // O16: the ambiance music starts when something first enters its trigger, and only then.
        [Fact]
        public void AmbianceStartsOnFirstEntryOnly()
        {
            LoadLevel();
            var music = Find<GameManager>().GetComponent<AudioSource>();
            Assert.False(music.isPlaying);
            Place<StartAmbianceMusicScript>(0, 1, _ => { });
            Assert.True(music.isPlaying);
            music.Stop();
            MovePlayer(10);
            MovePlayer(0);
            Assert.False(music.isPlaying);
        }

        // O17: leaving the animator state that holds the behaviour sets its parameter back to false.
        [Fact]
        public void StateExitResetsParameter()
        {
            LoadLevel();
            var animator = Player.GetComponent<Animator>();
            EngineHost.AttachStateBehaviour(animator, "Attack", new EndParamBehaviour());
            EngineHost.PlayState(animator, "Attack");
            animator.SetBool("IsAttacking", true);
            EngineHost.Step();
            Assert.True(animator.GetBool("IsAttacking"));
            EngineHost.PlayState(animator, "Idle");
            Assert.False(animator.GetBool("IsAttacking"));
        }
    }
}
