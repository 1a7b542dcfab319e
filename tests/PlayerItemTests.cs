/*
 * Each test drives the example game through EngineHost as a player would: it continues a saved
 * game in the first level, builds scene objects on or beside the player, steps frames or waits
 * seconds, and then checks the HUD, the player's stats and the values in PlayerPrefs. Play, Place
 * and Pickup pass the player's position down so that every new trigger starts already overlapping
 * him, and Child gives a pickup the particle or light parts its script reads. Time only moves
 * through EngineHost.Step and Wait, so every assertion holds for the exact frame count or delay
 * spent before it. GameTest resets the engine and preferences for each test, and that is why saved
 * values set here never carry from one test to the next.
 */
using System;
using Sprites._Main_character.Scripts;
using Sprites.Items.Arrows;
using Sprites.Items.Stones;
using Sprites.Items.XP;
using Sprites.Objects.Barrier;
using Sprites.Objects.Respawn_Point;
using TMPro;
using UI_Elements.HUD;
using UI_Elements.Quests;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Tests
{
    public class PlayerItemTests : GameTest
    {
        /// <summary>Continues a saved game in the first level and waits until the player can play.</summary>
        private static PlayerSystem Play()
        {
            // Setting hasGame makes the scene continue a saved game, and PlayerY puts the player
            // on the ground at y = 1.
            PlayerPrefs.SetInt("hasGame", 1);
            PlayerPrefs.SetFloat("PlayerY", 1);
            Load("0 - Beginning");
            // The 3 s wait covers the level start overview. Until it ends the player cannot act
            // and respawn points do not save, as RespawnPointWaitsUntilThePlayerCanPlay shows by
            // checking at 1.5 s and again at 3 s.
            EngineHost.Wait(3);
            return Find<PlayerSystem>();
        }

        /// <summary>Places an object with a trigger collider on the player, built as a scene holds it.</summary>
        private static GameObject Place(string name, Action<GameObject> wire, params Type[] components)
        {
            GameObject go = null;
            // The object is created, placed on the player and wired inside a single Build
            // callback. So its fields are set before it runs, and it overlaps the player from its
            // first step. Place itself never steps, so each caller steps or waits to let the
            // trigger fire.
            EngineHost.Build(() =>
            {
                go = new GameObject(name, components);
                go.transform.position = Find<PlayerSystem>().transform.position;
                wire(go);
            });
            return go;
        }

        /// <summary>A pickup with a trigger circle, an audio source and a sprite, at the player or x beside him.</summary>
        private static GameObject Pickup<T>(string name, Action<T> wire, float x = 0) where T : Component =>
            Place(name, o =>
            {
                o.GetComponent<CircleCollider2D>().isTrigger = true;
                o.GetComponent<SpriteRenderer>().sprite = new Sprite(name);
                // The offset is added after Place has set the position, so x is measured from the
                // player. For example, 2.6 puts a 2.5-radius coin just outside his reach.
                o.transform.position += new Vector3(x, 0, 0);
                wire(o.GetComponent<T>());
            }, typeof(CircleCollider2D), typeof(AudioSource), typeof(SpriteRenderer), typeof(T));

        /// <summary>
        /// This builds a named child under the pickup that holds the given component, such as the
        /// glow and burst particles the coin and stone scripts are handed.
        /// </summary>
        private static T Child<T>(Component parent, string name) where T : Component =>
            Example.SceneBuilders.Make(name, parent.transform, typeof(T)).GetComponent<T>();

        // P9: the bars follow health and shield, low life sounds the alarm and pulses the exposure, a trigger box shows
        // its tip once, the lever help shows its glyph, and a message within 2 s of the last is dropped.
        [Fact]
        public void HudFollowsHealthShowsTipsHelpAndDropsQuickMessages()
        {
            var player = Play();
            var hud = Find<HudScript>();
            Assert.Equal("100/100", hud.healthbarText.text);
            Assert.False(hud.shieldbar.activeSelf);

            // The shield bar is hidden at full health with no shield, and a shield of 10 shows it.
            player.GetShield(10);
            Assert.True(hud.shieldbar.activeSelf);
            Assert.Equal("10/100", hud.shieldbarText.text);
            // The 10 shield takes the first 10 of the 95 damage, and health takes the other 85.
            // 100 − 85 gives "15/100", and the shield drops to "0/100".
            player.TakeDamage(95);
            EngineHost.Step();
            Assert.Equal(("15/100", "0/100"), (hud.healthbarText.text, hud.shieldbarText.text));
            Assert.True(hud.GetComponent<AudioSource>().isPlaying);
            // One alarm runs, though TakeDamage calls the HUD twice: the exposure rises 0.2 a second for 10 s, falls, and rises again.
            Find<StoneSystem>().cvs.m_Profile.TryGet(out ColorAdjustments colors);
            // The exposure starts from 0.2 (the value it is reset to below), so one second of rise
            // reads 0.4.
            EngineHost.Wait(1);
            Assert.Equal(0.4f, colors.postExposure.value, 1);
            EngineHost.Wait(13);
            // Traced from the start: it rises to 2.2 at 10 s, then falls 0.2 a second, giving 2.2
            // − 4 × 0.2 = 1.4 at 14 s. It reaches 0.2 at 20 s and rises to 0.4 at 21 s, which is
            // the next check.
            Assert.Equal(1.4f, colors.postExposure.value, 1);
            EngineHost.Wait(7);
            Assert.Equal(0.4f, colors.postExposure.value, 1);
            Assert.True(hud.GetComponent<AudioSource>().isPlaying);
            // 15 + 50 gives 65 health, which is no longer low. The alarm stops and the exposure
            // goes back to its resting 0.2. The shield bar hides again because the shield is 0.
            player.GetHealth(50);
            EngineHost.Step(2);
            Assert.False(hud.GetComponent<AudioSource>().isPlaying);
            Assert.Equal(0.2f, colors.postExposure.value);
            Assert.False(hud.shieldbar.activeSelf);

            var box = Place("Trigger Box", go =>
            {
                go.GetComponent<BoxCollider2D>().isTrigger = true;
                // A new UnityEvent is assigned before the listener is added, so the listener has
                // an event to attach to.
                go.GetComponent<TriggerBoxScript>().whatToDo = new UnityEngine.Events.UnityEvent();
                go.GetComponent<TriggerBoxScript>().whatToDo.AddListener(
                    () => Find<GlobalVariables>().ShowTip_EditorOnly("jump"));
            }, typeof(BoxCollider2D), typeof(TriggerBoxScript));
            EngineHost.Step();
            Assert.Equal("need to jump ?", hud.tipTitle.text);
            Assert.Equal("jump with <sprite index=84>", hud.tipText.text);
            Assert.Equal(1, EngineHost.TriggerCount(hud.tipPanel.GetComponent<Animator>(), "New_1"));
            EngineHost.Wait(1);
            // A destroyed Unity object compares as false, so this checks that the trigger box
            // removed itself after its tip.
            Assert.False(box);
            // The same tip key in different case does not play the panel's New_1 trigger again, so
            // the count stays at 1.
            Find<GlobalVariables>().ShowTip_EditorOnly("Jump");
            Assert.Equal(1, EngineHost.TriggerCount(hud.tipPanel.GetComponent<Animator>(), "New_1"));

            hud.ToggleInteractHelp(true, "lever");
            Assert.Equal("<sprite index=55>  use", hud.helpObject.GetComponent<TMPro.TextMeshProUGUI>().text);

            // The wait puts more than 2 s between these messages and the earlier one. As a result
            // "first" is shown and "second", sent in the same frame, is dropped.
            EngineHost.Wait(2);
            hud.ShowNewMessage("first", Color.white);
            hud.ShowNewMessage("second", Color.white);
            Assert.Equal("first", hud.messageBox.GetComponent<TMPro.TextMeshProUGUI>().text);
        }
    
        // P9: a game saved at low health sounds the alarm at the first hit once the level start overview has shown the HUD.
        [Fact]
        public void LowLifeAlarmSoundsAfterOverviewAtSavedLowHealth()
        {
            // The saved health of 15 is already in the low range, so one point of damage after the
            // overview is enough to start the alarm.
            PlayerPrefs.SetInt("PlayerHealth", 15);
            var player = Play();
            player.TakeDamage(1);
            EngineHost.Step();
            Assert.True(Find<HudScript>().GetComponent<AudioSource>().isPlaying);
        }

        // P10: a floating text rises from the object and goes after 2 s; a dialog shows 2.5 above the speaker.
        [Fact]
        public void FloatingTextRisesAndGoesDialogShowsAboveSpeaker()
        {
            var player = Play();
            var manager = Find<GameManager>();
            var at = player.transform.position;
            // The colour 255, 44, 57 in bytes is the Color 1, 44/255, 57/255 checked below.
            manager.ShowNewTextDamage(player.transform, "-12", new Color32(255, 44, 57, 255), 8);
            var popup = FindObject("Damage Text(Clone)");
            var text = popup.GetComponent<TextMeshPro>();
            Assert.Equal(("-12", 8f, new Color(1, 44 / 255f, 57 / 255f, 1)), (text.text, text.fontSize, text.color));
            EngineHost.Step();
            // After one frame the popup is expected 0.8 above the player's position plus 0.16 of
            // rise.
            Assert.Equal(at.y + 0.8f + 0.16f, popup.transform.position.y, 2);
            Assert.Equal(("UI", 500), (popup.GetComponent<MeshRenderer>().sortingLayerName, popup.GetComponent<MeshRenderer>().sortingOrder));
            EngineHost.Wait(2);
            // The popup is destroyed by 2 s, so the Unity object compares as false.
            Assert.False(popup);

            manager.ShowNewDialog(player.transform, "What's that place ?", Color.white, 10);
            var dialog = FindObject("Dialog Text(Clone)");
            Assert.Equal(at.y + 2.5f, dialog.transform.position.y, 3);
            Assert.Equal(("What's that place ?", 10f), (dialog.GetComponent<TextMeshPro>().text, dialog.GetComponent<TextMeshPro>().fontSize));
        }

        // P11: a quest shows under the HUD's quest position, counts its steps and leaves once completed.
        [Fact]
        public void QuestCountsStepsThenCompletesAndLeaves()
        {
            Play();
            var manager = Find<GameManager>();
            // A quest with 2 steps starts at "0/2".
            var quest = manager.NewQuest("arena", "survive enemy waves", 2);
            var script = quest.GetComponent<QuestScript>();
            // The quest object is parented under the HUD's questStartPosition transform.
            Assert.Equal(Find<HudScript>().questStartPosition, quest.transform.parent);
            Assert.Equal(("arena", "survive enemy waves", "0/2"), (script.titleText.text, script.messageText.text, script.progressText.text));
            script.UpdateQuest();
            Assert.Equal("1/2", script.progressText.text);
            script.UpdateQuest();
            Assert.Equal("completed", script.progressText.text);
            // Further updates after completion leave the progress text as "completed".
            script.UpdateQuest();
            Assert.Equal("completed", script.progressText.text);
            // The quest removes itself a little before 3.1 s after completing.
            EngineHost.Wait(3.1f);
            Assert.False(quest);

            // A local quest is created already completed, and Find picks it up because the arena
            // quest is gone.
            manager.CompletedLocalQuest("medic", "heal yourself");
            var local = Find<QuestScript>();
            Assert.Equal(("medic", "completed"), (local.titleText.text, local.progressText.text));
        }

        // P12: a coin gives 15 XP once; a new level raises max health, shield and arrows, kept after saving and reloading.
        [Fact]
        public void XpCoinGivesXpAndLevelsRaiseCapacitiesKeptAfterReload()
        {
            var player = Play();
            var hud = Find<HudScript>();
            var coin = Pickup<XpCoinScript>("XP Coin", c =>
            {
                c.updateEffect = Child<ParticleSystem>(c, "Coin Glow");
                c.particleEffect = Child<ParticleSystem>(c, "Coin Burst");
            });
            // Two frames let the physics step register the overlap and the script react.
            EngineHost.Step(2);
            Assert.Equal(15, player.CurrentXp);
            Assert.Equal(1, PlayerPrefs.GetInt("XpCoinsCollected"));
            // The text reads 500 per level, so this shows the first level's progress.
            Assert.Equal("15/500 xp", hud.xpCurrentText.text);
            Assert.Equal("+15 xp", FindObject("XP Message(Clone)").GetComponent<TextMeshProUGUI>().text);
            EngineHost.Wait(0.6f);
            Assert.False(coin);
            // The XP stays at 15 while the coin plays out and is destroyed, so the coin paid only
            // once.
            Assert.Equal(15, player.CurrentXp);

            // 15 + 985 gives exactly 1000 XP. At 500 per level that is two level-ups, so the level
            // is 3 with "0/500" left over.
            Find<XpSystemScript>().NewXpMessage(985, "boss killed");
            Assert.Equal(("level 3", "0/500 xp"), (hud.xpLevelText.text, hud.xpCurrentText.text));
            Assert.Equal((120, 120, 7), (player.maxHealth, player.maxShield, player.MaxArrows));
            // Max health rises to 120, but current health stays at 100.
            Assert.Equal("100/120", hud.healthbarText.text);
            EngineHost.Step();
            // The arrow cap text needs one more frame before it shows the new maximum of 7.
            Assert.Equal("/7", hud.maxArrowsText.text);
            // This saves the stats that the reloaded level reads back below.
            Find<GameManager>().SaveInfo(0, 1, "0 - Beginning");

            Load("0 - Beginning");
            EngineHost.Wait(3);
            player = Find<PlayerSystem>();
            Assert.Equal((1000, 120, 120, 7), (player.CurrentXp, player.maxHealth, player.maxShield, player.MaxArrows));
            Assert.Equal(("level 3", "100/120"), (Find<HudScript>().xpLevelText.text, Find<HudScript>().healthbarText.text));
        }

        // P12: a coin out of reach flies to the player and counts once; a bad stored count starts again at 0; the
        // 100th coin completes the collector quest.
        [Fact]
        public void CoinFliesToPlayerCountsOnceAndCompletesCollectorQuest()
        {
            var player = Play();
            // The negative stored count is read back as 0 after the first pickup, not as −2.
            PlayerPrefs.SetInt("XpCoinsCollected", -3);
            GameObject Coin() => Pickup<XpCoinScript>("XP Coin", c =>
            {
                c.GetComponent<CircleCollider2D>().radius = 2.5f;
                c.updateEffect = Child<ParticleSystem>(c, "Coin Glow");
                c.particleEffect = Child<ParticleSystem>(c, "Coin Burst");
            }, 2.6f);
            var coin = Coin();
            EngineHost.Step(2);
            // The coin sits 2.6 from the player with a 2.5 radius, so after two frames nothing has
            // been collected.
            Assert.Equal(0, player.CurrentXp);
            EngineHost.Wait(0.5f);
            // Within half a second the coin has moved to 1.7–2.1 from the player, coming toward
            // him, and has paid its 15 XP.
            Assert.InRange(coin.transform.position.x - player.transform.position.x, 1.7f, 2.1f);
            Assert.Equal((15, 0), (player.CurrentXp, PlayerPrefs.GetInt("XpCoinsCollected")));

            // 99 stored coins make the next one the hundredth.
            PlayerPrefs.SetInt("XpCoinsCollected", 99);
            Coin();
            EngineHost.Wait(1);
            // 80 is 15 + 15 from the two coins plus another 50, so completing the collector quest
            // adds XP beyond the coin's own.
            Assert.Equal((80, 100), (player.CurrentXp, PlayerPrefs.GetInt("XpCoinsCollected")));
            Assert.Equal("collector", Find<QuestScript>().titleText.text);
        }

        // P13: a stone gives its effect for its time, then none, and comes back; a barrier ends the effect at once.
        [Fact]
        public void StoneGivesEffectForItsTimeAndBarrierEndsIt()
        {
            var player = Play();
            var hud = Find<HudScript>();
            var stones = player.GetComponent<StoneSystem>();
            var stone = Pickup<StonePickupScript>("Firestone", s =>
            {
                s.stoneName = "firestone";
                // With a respawn time of 2, the stone's collider comes back after the effect has
                // ended.
                s.respawnTime = 2;
                s.pickupParticle = Child<ParticleSystem>(s, "Stone Particle");
                Child<Light2D>(s, "Stone Light");
            }, 0.5f);
            EngineHost.Step(2);
            Assert.Equal("firestone", stones.GetCurrentStone());
            // The HUD reads "1 seconds left" once the effect has been running for two frames.
            Assert.Equal(("firestone", "1 seconds left"), (hud.stoneText.text, hud.stoneTimeText.text));
            Assert.Equal(new Color32(252, 5, 5, 180), (Color32)stones.globalLight.color);
            // Taking the stone gives 25 XP and counts it in StonesTaken.
            Assert.Equal((25, 1), (player.CurrentXp, PlayerPrefs.GetInt("StonesTaken")));
            // The pickup's collider is turned off so that the stone cannot be taken again while it
            // respawns.
            Assert.False(stone.GetComponent<CircleCollider2D>().enabled);
            // The player steps away, so the returning stone is not picked up again the moment its
            // collider comes back.
            player.transform.position += new Vector3(-5, 0, 0);
            EngineHost.Wait(2);
            Assert.Equal("none", stones.GetCurrentStone());
            EngineHost.Wait(2.5f);
            Assert.True(stone.GetComponent<CircleCollider2D>().enabled);

            // A tankstone with a 10 s time would still be running, so the barrier is what ends it.
            stones.PickupStone("tankstone", 10, null);
            Place("Barrier", b => b.GetComponent<BoxCollider2D>().isTrigger = true, typeof(BoxCollider2D), typeof(BarrierScript));
            EngineHost.Step(2);
            Assert.Equal("none", stones.GetCurrentStone());
            // Ending the effect plays End on the HUD's stone panel once.
            Assert.Equal(1, EngineHost.TriggerCount(hud.stonePanel.GetComponent<Animator>(), "End"));
        }

        // P13: speedstone doubles the run speed, updownstone turns gravity and the sprite upside down, and an
        // unknown stone ends the running effect and starts nothing.
        [Fact]
        public void StonesChangeThePlayerAndAnUnknownStoneOnlyEndsTheEffect()
        {
            var player = Play();
            var stones = player.GetComponent<StoneSystem>();
            var movement = player.GetComponent<Sprites._Main_character.Controller_scripts.Scripts.Player.PlayerMovement>();
            var body = player.GetComponent<Rigidbody2D>();
            stones.PickupStone("speedstone", 5, null);
            EngineHost.Step();
            // 86 is twice the normal run speed of 43.
            Assert.Equal(86f, movement.runSpeed);
            stones.PickupStone("updownstone", 5, null);
            EngineHost.Step();
            // The updownstone replaces the speedstone, so the speed goes back to 43. Gravity is
            // turned from 4 to −4, and the player's y scale flips to −1.
            Assert.Equal((43f, -4f, -1f), (movement.runSpeed, body.gravityScale, player.transform.localScale.y));
            var xp = player.CurrentXp;

            stones.PickupStone("rockstone", 5, null);
            EngineHost.Step();
            Assert.Equal("none", stones.GetCurrentStone());
            Assert.Equal((4f, 1f), (body.gravityScale, player.transform.localScale.y));
            // The unknown stone gives no XP and is not counted, so StonesTaken stays at 2 for the
            // two known stones.
            Assert.Equal((xp, 2), (player.CurrentXp, PlayerPrefs.GetInt("StonesTaken")));
        }

        // P14: an arrow pickup adds an arrow and 5 XP; at the cap it stays and says so.
        [Fact]
        public void ArrowPickupAddsArrowUntilTheCap()
        {
            // Starting with 4 arrows means a single pickup reaches the cap of 5 used below.
            PlayerPrefs.SetInt("arrows", 4);
            var player = Play();
            var arrow = Pickup<ArrowSpawnScript>("Arrow Pickup", a => { });
            EngineHost.Step(2);
            // The pickup adds one arrow and 5 XP, and then destroys itself.
            Assert.Equal((5, 5), (player.ArrowsLeft, player.CurrentXp));
            Assert.Equal("  x5", Find<HudScript>().currentArrowsText.text);
            Assert.False(arrow);

            arrow = Pickup<ArrowSpawnScript>("Arrow Pickup", a => { });
            EngineHost.Step(2);
            // At the cap the pickup is not destroyed, and the player is told in a floating text
            // that he cannot carry more arrows.
            Assert.True(arrow);
            Assert.Equal(5, player.ArrowsLeft);
            Assert.Equal("cannot carry\nmore arrows", FindObject("Damage Text(Clone)").GetComponent<TextMeshPro>().text);
        }

        // P15: a respawn point saves once; continuing from the menu brings the player back there with the saved stats.
        [Fact]
        public void RespawnPointSavesAndContinuingRestoresFloorPositionAndStats()
        {
            PlayerPrefs.SetInt("arrows", 3);
            var player = Play();
            var point = Place("Respawn Point", p =>
            {
                p.GetComponent<BoxCollider2D>().isTrigger = true;
                p.transform.position = new Vector3(20, 1, 0);
                p.GetComponent<RespawnPointScript>().text = "the beginning";
                p.GetComponent<RespawnPointScript>().objectLight = p.GetComponent<Light2D>();
                // The light starts at 0 so the check below can see the activation brighten it to
                // at least 2.
                p.GetComponent<Light2D>().intensity = 0;
            }, typeof(BoxCollider2D), typeof(Animator), typeof(Light2D), typeof(RespawnPointScript));
            // The player is hurt before reaching the point, so the save stores a health of 50
            // rather than 100.
            player.TakeHealthDamage(70);
            EngineHost.Wait(0.6f);
            player.transform.position = new Vector3(20, 1, 0);
            EngineHost.Wait(2.5f);
            var hud = Find<HudScript>();
            // Activate fires once, and the save stores the point's x of 20, the level name, the
            // health and the 3 arrows.
            Assert.Equal(1, EngineHost.TriggerCount(point.GetComponent<Animator>(), "Activate"));
            Assert.Equal("the beginning", hud.levelText.text);
            Assert.True(point.GetComponent<Light2D>().intensity >= 2);
            Assert.Equal(1, EngineHost.TriggerCount(hud.savingText, "Save"));
            Assert.Equal((20f, "0 - Beginning", 50, 3), (PlayerPrefs.GetFloat("PlayerX"), PlayerPrefs.GetString("CurrentFloor"),
                PlayerPrefs.GetInt("PlayerHealth"), PlayerPrefs.GetInt("arrows")));

            Load("Start Menu");
            // The two Submit presses, with a frame between them, go through the start menu to
            // continue the saved game.
            EngineHost.Submit();
            EngineHost.Step();
            EngineHost.Submit();
            EngineHost.Wait(1);
            Assert.Equal("0 - Beginning", ActiveScene);
            EngineHost.Wait(3);
            player = Find<PlayerSystem>();
            // The continued game puts the player back at the saved x of 20 with the saved health
            // and arrows.
            Assert.Equal(20f, player.transform.position.x, 1);
            Assert.Equal((50, 3), (player.WhatIsCurrentHealth(), player.ArrowsLeft));
            Assert.Equal("50/100", Find<HudScript>().healthbarText.text);
        }
    
        // P15: a respawn point the player stands on during the level start overview saves only once play begins.
        [Fact]
        public void RespawnPointWaitsUntilThePlayerCanPlay()
        {
            PlayerPrefs.SetInt("hasGame", 1);
            PlayerPrefs.SetFloat("PlayerY", 1);
            Load("0 - Beginning");
            // The point is built on the player while the overview is still running.
            var point = Place("Respawn Point", p =>
            {
                p.GetComponent<BoxCollider2D>().isTrigger = true;
                p.GetComponent<RespawnPointScript>().objectLight = p.GetComponent<Light2D>();
            }, typeof(BoxCollider2D), typeof(Animator), typeof(Light2D), typeof(RespawnPointScript));
            EngineHost.Wait(1.5f);
            Assert.Equal(0, EngineHost.TriggerCount(point.GetComponent<Animator>(), "Activate"));
            // During the overview no save has been written, so the CurrentFloor key does not exist
            // yet.
            Assert.False(PlayerPrefs.HasKey("CurrentFloor"));
            EngineHost.Wait(1.5f);
            Assert.Equal(1, EngineHost.TriggerCount(point.GetComponent<Animator>(), "Activate"));
            Assert.Equal("0 - Beginning", PlayerPrefs.GetString("CurrentFloor"));
        }
    }
}
