using System;
using System.Linq;
using Scenes.History;
using Scenes.History.Music;
using Sprites._Arena.Door_Opener;
using Sprites._Frosty.Frost_Lever;
using Sprites._Jungle.Button;
using Sprites._Main_character.Bow.Arrow;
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
using Cinemachine;
using Pathfinding;
using Sprites._Main_character.Controller_scripts.Scripts.Player;
using UI_Elements.HUD;
using UI_Elements.Indicators;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using Xunit;

namespace Tests
{
    public class ObjectTests : GameTest
    {
        private static GameObject Player => Find<PlayerSystem>().gameObject;

        private static string State(GameObject go) =>
            new[] { "Open", "Closed", "Idle" }.First(s => go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(s));

        private static int Triggers(GameObject go, string name) => EngineHost.TriggerCount(go.GetComponent<Animator>(), name);

        private static bool Solid(GameObject go) => go.GetComponent<BoxCollider2D>().enabled;

        private static float Shake => Find<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain;

        /// <summary>Loads a level with the player standing at (0, 1), past the level start overview.</summary>
        private static void LoadLevel(string level = "1 - Dusty Desert")
        {
            PlayerPrefs.SetFloat("PlayerY", 1);
            Load(level);
            EngineHost.Wait(2.5f);
        }

        /// <summary>A door of a level: its controller goes to "Open" on the Open trigger, to "Closed" on Closing.</summary>
        private static GameObject Door(string name, float x)
        {
            var door = new GameObject(name, typeof(Animator), typeof(BoxCollider2D));
            door.transform.position = new Vector3(x, 1, 0);
            EngineHost.AddTransition(door.GetComponent<Animator>(), "Open", "Open");
            EngineHost.AddTransition(door.GetComponent<Animator>(), "Closing", "Closed");
            return door;
        }

        private static GameObject Trigger(string name, float x, float y, params Type[] components)
        {
            var go = new GameObject(name, components.Prepend(typeof(BoxCollider2D)).ToArray());
            go.transform.position = new Vector3(x, y, 0);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            return go;
        }

        private static LightIndicatorScript Light(LightIndicatorScript.Colors color)
        {
            var light = new GameObject("Light", typeof(Light2D), typeof(LightIndicatorScript)).GetComponent<LightIndicatorScript>();
            light.lightColor = color;
            return light;
        }

        /// <summary>The bomb a generator drops: it falls, and its trigger explodes on what it meets.</summary>
        private static GameObject BombPrefab()
        {
            var bomb = EngineHost.Prefab("Bomb", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer),
                typeof(AudioSource), typeof(BombScript));
            bomb.tag = "Bomb";
            bomb.GetComponent<CircleCollider2D>().isTrigger = true;
            bomb.GetComponent<AudioSource>().clip = new AudioClip("explosion", 1);
            bomb.GetComponent<BombScript>().explosionParticle = EngineHost.Prefab("Explosion", typeof(ParticleSystem));
            return bomb;
        }

        private static GameObject Box(float x, float y)
        {
            var box = new GameObject("Breakable Box", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Light2D),
                typeof(BreakableBoxScript));
            box.transform.position = new Vector3(x, y, 0);
            box.GetComponent<BreakableBoxScript>().explosionParticle =
                new GameObject("Box Particles", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            return box;
        }

        private static EnnemySystem Enemy(string name, float x, params Type[] components)
        {
            var enemy = new GameObject(name, components.Prepend(typeof(EnnemySystem)).Prepend(typeof(AudioSource))
                .Prepend(typeof(Animator)).Prepend(typeof(BoxCollider2D)).Prepend(typeof(Rigidbody2D)).ToArray());
            enemy.tag = "Ennemy";
            enemy.layer = LayerMask.NameToLayer("Ennemy");
            enemy.transform.position = new Vector3(x, 1, 0);
            enemy.GetComponent<EnnemySystem>().maxHealth = 100;
            enemy.GetComponent<EnnemySystem>().bloodEffect = EngineHost.Prefab("Blood", typeof(ParticleSystem));
            return enemy.GetComponent<EnnemySystem>();
        }

        private static T Build<T>(Func<T> block)
        {
            var made = default(T);
            EngineHost.Build(() => made = block());
            EngineHost.Step();
            return made;
        }

        // O1: a timed lever opens the doors it controls, then closes them after its time and can be pulled again.
        [Fact]
        public void TimedLeverOpensDoorsThenClosesThemAfterItsTime()
        {
            LoadLevel();
            var door = Build(() => Door("Door", 15));
            var crate = Build(() => Door("Crate", 20));
            var lever = Build(() =>
            {
                var l = Trigger("Lever", 0, 1, typeof(Animator), typeof(SimpleLeverScript)).GetComponent<SimpleLeverScript>();
                l.objectsToControl = new[] { door, crate };
                l.time = 3;
                return l;
            });
            var help = Find<HudScript>().helpObject;
            Assert.Equal(1, Triggers(help, "Open"));
            Assert.Equal("<sprite index=55>  use", help.GetComponent<TMPro.TMP_Text>().text);

            EngineHost.PressAction("Attack");
            EngineHost.Step(2);
            Assert.Equal("Open", State(door));
            Assert.False(Solid(door));
            Assert.Equal("Idle", State(crate));
            Assert.Equal(1, Triggers(lever.gameObject, "Use"));
            Assert.Equal(270, FindObject("Indicator Arrow(Clone)").transform.eulerAngles.z, 1);
            Assert.Equal("opened 1 door/trapdoor for 3 seconds", Find<HudScript>().messageBox.GetComponent<TMPro.TMP_Text>().text);

            EngineHost.Wait(3);
            Assert.Equal("Closed", State(door));
            Assert.True(Solid(door));
            Assert.Equal(1, Triggers(lever.gameObject, "Reuse"));
            EngineHost.PressAction("Attack");
            EngineHost.Step(2);
            Assert.Equal("Open", State(door));
        }

        // O2: a reversed lever opens its doors at once, then closes them for good: event, then the doors go after 2 s.
        [Fact]
        public void ReversedLeverClosesOpenDoorsForGood()
        {
            LoadLevel();
            var fired = 0;
            var door = Build(() => Door("Trapdoor", -3));
            var lever = Build(() =>
            {
                var l = Trigger("Frost Lever", 0, 1, typeof(Animator), typeof(SimpleReversedLever)).GetComponent<SimpleReversedLever>();
                l.objectsToControl = new[] { door };
                l.eventToTrigger.AddListener(() => fired++);
                return l;
            });
            Assert.Equal("Open", State(door));
            Assert.False(Solid(door));

            EngineHost.PressAction("Attack");
            EngineHost.Step(2);
            Assert.Equal("Closed", State(door));
            Assert.True(Solid(door));
            Assert.Equal(1, Triggers(lever.gameObject, "Use"));
            Assert.Equal(1, fired);
            EngineHost.Wait(2);
            Assert.True(door == null);
        }

        // O3: a button opens its doors when the player lands on it from a jump, and 2 s later gives 10 XP and drops them.
        [Fact]
        public void ButtonOpensDoorsWhenJumpedOn()
        {
            LoadLevel();
            var fired = 0;
            var door = Build(() => Door("Door", -4));
            var button = Build(() =>
            {
                var b = Trigger("Button", 0, 0.25f, typeof(Animator), typeof(SimpleButtonScript));
                b.GetComponent<BoxCollider2D>().size = new Vector2(1, 0.5f);
                b.GetComponent<SimpleButtonScript>().objectsToControl = new[] { door };
                b.GetComponent<SimpleButtonScript>().eventToTrigger.AddListener(() => fired++);
                return b;
            });
            Assert.Equal(0, Triggers(button, "Press"));

            EngineHost.PressAction("Jump");
            EngineHost.Wait(1.5f);
            Assert.Equal(1, Triggers(button, "Press"));
            Assert.Equal(1, fired);
            Assert.Equal("Open", State(door));
            Assert.False(Solid(door));
            EngineHost.Wait(2);
            Assert.True(door == null);
            Assert.Equal(10, Find<PlayerSystem>().CurrentXp);
        }

        // O4: a switch opens the doors flagged open at start, and each use toggles every door; uses within 2 s are ignored.
        [Fact]
        public void SwitchTogglesEveryDoor()
        {
            LoadLevel();
            var open = Build(() => Door("Door A", 5));
            var closed = Build(() => Door("Door B", 6));
            var lever = Build(() =>
            {
                var l = Trigger("Switch", 0, 1, typeof(Animator), typeof(SimpleSwitchScript)).GetComponent<SimpleSwitchScript>();
                l.objectsToControl = new[] { open, closed };
                l.objectsState = new[] { true, false };
                return l;
            });
            EngineHost.Step();
            Assert.Equal("Open", State(open));
            Assert.False(Solid(open));
            Assert.Equal("Idle", State(closed));

            EngineHost.PressAction("Attack");
            EngineHost.Step(2);
            Assert.Equal("Closed", State(open));
            Assert.True(Solid(open));
            Assert.Equal("Open", State(closed));
            Assert.False(Solid(closed));
            EngineHost.PressAction("Attack");
            EngineHost.Step(2);
            Assert.Equal("Closed", State(open));
            EngineHost.Wait(2);
            EngineHost.PressAction("Attack");
            EngineHost.Step(2);
            Assert.Equal("Open", State(open));
            Assert.Equal("Closed", State(closed));
            Assert.Equal(2, Triggers(lever.gameObject, "Use"));
        }

        // O5: a pressure plate holds its doors open while the player stands on it, and closes them when the player leaves.
        [Fact]
        public void PressurePlateOpensDoorsWhilePlayerStandsOnIt()
        {
            LoadLevel();
            var door = Build(() => Door("Door", 30));
            var plate = Build(() =>
            {
                var p = Trigger("Pressure Plate", 0, 0.25f, typeof(Animator), typeof(SimplePressurePlateScript));
                p.GetComponent<BoxCollider2D>().size = new Vector2(1, 0.5f);
                p.GetComponent<SimplePressurePlateScript>().objectsToControl = new[] { door };
                p.GetComponent<SimplePressurePlateScript>().lightsIndicators = new[] { Light(LightIndicatorScript.Colors.Green) };
                return p;
            });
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

        // O6: a bomb breaks a box: the box goes dark at once, and once its particles end the camera shakes and the box goes.
        [Fact]
        public void BombBreaksBox()
        {
            LoadLevel();
            var box = Build(() => Box(20, 0.5f));
            var bomb = Build(() => UnityEngine.Object.Instantiate(BombPrefab(), new Vector3(20, 3, 0), Quaternion.identity));
            EngineHost.Wait(0.6f);
            Assert.False(box.GetComponent<SpriteRenderer>().enabled);
            Assert.False(box.GetComponent<BoxCollider2D>().enabled);
            Assert.False(box.GetComponent<Light2D>().enabled);
            Assert.True(box.GetComponent<BreakableBoxScript>().explosionParticle.isPlaying);
            Assert.False(bomb.GetComponent<SpriteRenderer>().enabled);
            Assert.Equal(0, Shake);

            EngineHost.Wait(1);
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
            var generator = Build(() =>
            {
                var g = new GameObject("Bomb Generator", typeof(Animator), typeof(BombGeneratorScript));
                g.transform.position = new Vector3(0, 8, 0);
                g.GetComponent<BombGeneratorScript>().bomb = BombPrefab();
                g.GetComponent<BombGeneratorScript>().delayBetweenBombs = 3;
                return g;
            });
            EngineHost.Wait(2.9f);
            Assert.Equal(0, Triggers(generator, "Drop"));
            EngineHost.Wait(0.1f);
            Assert.Equal(1, Triggers(generator, "Drop"));
            var bomb = FindObject("Bomb(Clone)");
            EngineHost.Wait(1.5f);
            Assert.Equal(85, Find<PlayerSystem>().WhatIsCurrentHealth());
            Assert.False(bomb.GetComponent<SpriteRenderer>().enabled);
            Assert.NotNull(FindObject("Explosion(Clone)"));
            EngineHost.Wait(1.2f);
            Assert.True(bomb == null);
            Assert.Equal(85, Find<PlayerSystem>().WhatIsCurrentHealth());
            EngineHost.Wait(0.4f);
            Assert.Equal(2, Triggers(generator, "Drop"));
        }

        // O8: on a ladder, "Ladder Vertical" climbs at 10 u/s without gravity; leaving the ladder gives gravity back.
        [Fact]
        public void LadderClimbsAndLetsGoAtTheTop()
        {
            LoadLevel();
            Build(() => Trigger("Ladder", 0, 4, typeof(IkeaScript)).GetComponent<BoxCollider2D>().size = new Vector2(1, 8));
            var body = Player.GetComponent<Rigidbody2D>();
            EngineHost.SetAxis("Ladder Vertical", 1);
            EngineHost.Step(5);
            Assert.True(Find<PlayerSystem>().IsPlayerOnLadder);
            Assert.True(Player.GetComponent<Animator>().GetBool("Echelle"));
            Assert.Equal(0, body.gravityScale);
            Assert.Equal(new Vector2(0.001f, 10), body.velocity);
            Assert.True(Player.transform.position.y > 1.5f);

            EngineHost.Wait(1);
            Assert.False(Find<PlayerSystem>().IsPlayerOnLadder);
            Assert.False(Player.GetComponent<Animator>().GetBool("Echelle"));
            Assert.Equal(4, body.gravityScale);
            EngineHost.SetAxis("Ladder Vertical", 0);
        }

        // O9: a ledge catches a jumping player and holds him at its grip, double jump given back; "Jump" lets go.
        [Fact]
        public void LedgeHoldsPlayerUntilJump()
        {
            LoadLevel();
            var ledge = Build(() =>
            {
                var l = Trigger("Ledge", 0, 4, typeof(PriseScript));
                l.GetComponent<PriseScript>().prisePos = new GameObject("Prise Position").transform;
                l.GetComponent<PriseScript>().prisePos.SetParent(l.transform, false);
                l.GetComponent<PriseScript>().prisePos.localPosition = new Vector3(0, -1, 0);
                return l;
            });
            EngineHost.PressAction("Jump");
            EngineHost.Wait(0.5f);
            var body = Player.GetComponent<Rigidbody2D>();
            Assert.True(Find<PlayerSystem>().IsPlayerOnLadder);
            Assert.True(Player.GetComponent<Animator>().GetBool("Prise"));
            Assert.Equal(0, body.gravityScale);
            Assert.True(Player.GetComponent<CharacterController2D>().canDoubleJump);
            EngineHost.Wait(1);
            Assert.Equal(new Vector3(0, 3, 0), Player.transform.position);

            EngineHost.PressAction("Jump");
            EngineHost.Step(2);
            Assert.False(Find<PlayerSystem>().IsPlayerOnLadder);
            Assert.False(Player.GetComponent<Animator>().GetBool("Prise"));
            Assert.Equal(4, body.gravityScale);
        }
    }
}
