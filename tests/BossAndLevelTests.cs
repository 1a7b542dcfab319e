using System;
using System.Linq;
using Example;
using Musics;
using Scenes.History;
using Scenes.History._0___Beginning;
using Scenes.History._1___Dusty_Desert;
using Scenes.History._2___New_Jungle;
using Scenes.History._3___Windy_Water;
using Scenes.History._4___Frosty_Falls;
using Sprites.Ennemies;
using Sprites.Ennemies.Compi;
using Sprites.Ennemies.Giant_Worm;
using Sprites.Ennemies.Running_Blade;
using Sprites.Ennemies.Running_Blade.gpeffe;
using Sprites.Ennemies.Running_Blade.proj;
using Sprites.Ennemies.Worm;
using Sprites.Objects;
using Sprites._Frosty.Final_boss;
using Sprites._Frosty.Final_boss.laser;
using Sprites._Jungle._Boss;
using Sprites._Main_character.Controller_scripts.Scripts.Player;
using Sprites._Main_character.Scripts;
using Sprites._Water.Boss;
using TMPro;
using UI_Elements.HUD;
using UI_Elements.Quests;
using UI_Elements.Stats;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The bosses and the five levels, loaded through the example's builders and played as a player would.</summary>
    public class BossAndLevelTests : GameTest
    {
        private static PlayerSystem Player => Find<PlayerSystem>();

        private static Animator PlayerAnimator => Player.GetComponent<Animator>();

        private static void WaitUntil(Func<bool> done, float seconds)
        {
            for (var t = 0f; t < seconds && !done(); t += EngineHost.FrameTime)
            {
                EngineHost.Step();
            }
        }

        /// <summary>
        /// Runs right from 3 units before x on the floor at height y until x is reached (a trigger box there starts a
        /// cinematic).
        /// </summary>
        private static void RunTo(float x, float y)
        {
            Player.transform.position = new Vector3(x - 3, y, 0);
            EngineHost.SetAxis("Horizontal Move", 1);
            WaitUntil(() => Player.transform.position.x >= x, 5);
            EngineHost.SetAxis("Horizontal Move", 0);
        }

        private static QuestScript Quest(string title) =>
            UnityEngine.Object.FindObjectsOfType<QuestScript>().FirstOrDefault(q => q.titleText.text == title);

        /// <summary>A blow as the player's attack deals it, big enough to end the boss.</summary>
        private static void Kill(GameObject boss) => boss.GetComponent<EnnemySystem>().TakeDamage(1000);

        // L0: a new game plays the intro, then the first boss fight, then the teleport to level 1 with the stats saved.
        [Fact]
        public void NewGameGoesFromIntroThroughFirstBossToLevel1()
        {
            Load(SceneBuilders.Levels[0]);
            var cinematics = Find<Level0Cinematics>();
            Assert.Equal(0.2f, Time.timeScale);
            Assert.True(cinematics.beginCinematicScreen.activeSelf);
            WaitUntil(() => FindObject("Dialog Text(Clone)") != null, 30);
            Assert.Equal("What's that place ?", FindObject("Dialog Text(Clone)").GetComponent<TMP_Text>().text);
            EngineHost.Wait(12);
            Assert.Equal("explore the place", Find<HudScript>().tipTitle.text);
            Assert.True(Player.GetComponent<PlayerMovement>().isPlayerAlive);

            RunTo(941, -144);
            WaitUntil(() => Quest("floor boss") != null, 10);
            Assert.True(Player.transform.position.x >= 985);
            Assert.False(cinematics.pressurePlate2.GetComponent<BoxCollider2D>().enabled);
            Assert.True(cinematics.robitSbire1.activeSelf && cinematics.harpieSbire1.activeSelf);
            EngineHost.Step();
            Assert.True(cinematics.firstBoss.GetComponent<Animator>().GetBool("Wake"));

            Kill(cinematics.firstBoss);
            EngineHost.Wait(2);
            Assert.Equal("completed", Quest("floor boss").progressText.text);
            Assert.Null(FindObject("[BOSS] Running Blade"));

            RunTo(1036, -144);
            WaitUntil(() => PlayerAnimator.GetBool("IsJumping"), 15);
            Assert.Equal(1041.66f, Player.transform.position.x, 0);
            WaitUntil(() => ActiveScene == SceneBuilders.Levels[1], 5);
            Assert.Equal(SceneBuilders.Levels[1], ActiveScene);
            Assert.Equal(850, PlayerPrefs.GetInt("XP")); // 800 for the boss, 50 for the first kill
            Assert.True(PlayerPrefs.GetInt("PlayerHealth") >= 50);
            Assert.Equal(20, PlayerPrefs.GetInt("cacDamage"));
        }

        // L0, L1, L2, L3, L4: a saved game resumes each level at its saved position, without the intro.
        [Fact]
        public void SavedGameResumesEachLevelAtItsSavedPosition()
        {
            PlayerPrefs.SetInt("hasGame", 1);
            PlayerPrefs.SetFloat("PlayerX", 500);
            PlayerPrefs.SetFloat("PlayerY", 2600);
            foreach (var level in SceneBuilders.Levels)
            {
                Load(level);
                Assert.Equal(500, Player.transform.position.x);
                Assert.Equal(2600, Player.transform.position.y, 0);
                Assert.Equal(1f, Time.timeScale);
            }
        }

        // L1: from level 0's last spot the player rises through the trapdoors onto the second floor, the level's ambiance
        // playing; running on, he saves at its respawn point and meets the miniboss, whose quest its death ends; the
        // worm fight and the exit lead to level 2.
        [Fact]
        public void Level1RisesThroughTrapdoorsThenMinibossBossAndExitLeadToLevel2()
        {
            PlayerPrefs.SetFloat("PlayerX", 931);
            PlayerPrefs.SetFloat("PlayerY", -144);
            Load(SceneBuilders.Levels[1]);
            var cinematics = Find<Level1Cinematics>();
            Assert.Equal(new Vector3(860, 467, 0), Player.transform.position);
            EngineHost.Wait(2);
            Assert.False(cinematics.trapdoor1.GetComponent<BoxCollider2D>().enabled);
            Assert.True(PlayerAnimator.GetBool("IsJumping"));
            EngineHost.Wait(1.5f);
            Assert.True(cinematics.trapdoor4.GetComponent<BoxCollider2D>().enabled);
            Assert.True(Player.transform.position.y > 520);
            Assert.True(cinematics.GetComponent<AudioSource>().isPlaying);

            EngineHost.Wait(2);
            EngineHost.SetAxis("Horizontal Move", 1);
            WaitUntil(() => Quest("local quest") != null, 15);
            EngineHost.SetAxis("Horizontal Move", 0);
            Assert.Equal((883f, 507f, "1 - Dusty Desert"),
                (PlayerPrefs.GetFloat("PlayerX"), PlayerPrefs.GetFloat("PlayerY"), PlayerPrefs.GetString("CurrentFloor")));
            Assert.Equal("eliminate running blade", Quest("local quest").messageText.text);
            var miniboss = FindObject("[BOSS] Running Blade");
            EngineHost.Wait(1);
            Assert.True(miniboss.GetComponent<Animator>().GetBool("Wake"));
            Kill(miniboss);
            Assert.Equal("completed", Quest("local quest").progressText.text);

            // A dash into the arena: the cinematic takes control and ends the dash at once.
            EngineHost.Wait(10);
            Player.transform.position = new Vector3(987, 507, 0);
            EngineHost.PressAction("Dash");
            WaitUntil(() => !Player.GetComponent<PlayerMovement>().isPlayerAlive, 1);
            Assert.False(PlayerAnimator.GetBool("IsDashing"));
            WaitUntil(() => Quest("floor boss") != null, 10);
            Assert.Equal("kill giant worm", Quest("floor boss").messageText.text);

            Kill(cinematics.firstBoss);
            WaitUntil(() => Player.transform.position.x >= 1103, 20);
            EngineHost.Wait(2.1f);
            Assert.True(Player.GetComponent<PlayerMovement>().isPlayerAlive);
            RunTo(1111, 507);
            WaitUntil(() => PlayerAnimator.GetBool("IsJumping"), 5);
            Assert.Equal(1118.07f, Player.transform.position.x, 0);
            WaitUntil(() => ActiveScene == SceneBuilders.Levels[2], 10);
            Assert.Equal(SceneBuilders.Levels[2], ActiveScene);
            Assert.Equal(1850, PlayerPrefs.GetInt("XP")); // 800 + 1000 for the bosses, 50 for the first kill
        }

        // L2: from level 1's last spot the player rises into level 2; the jungle boss fight and the exit, with its teleport
        // sound heard after the boss music's fade, lead to level 3.
        [Fact]
        public void Level2RisesThenBossAndExitLeadToLevel3()
        {
            PlayerPrefs.SetFloat("PlayerX", 883);
            PlayerPrefs.SetFloat("PlayerY", 507);
            Load(SceneBuilders.Levels[2]);
            var cinematics = Find<Level2Cinematics>();
            Assert.Equal(new Vector3(883, 1339, 0), Player.transform.position);
            Assert.Equal(0, cinematics.globalLight.intensity);
            EngineHost.Wait(2.5f);
            Assert.False(cinematics.trapdoor3.GetComponent<BoxCollider2D>().enabled);
            Assert.True(Player.transform.position.y > 1358);
            Assert.Equal(0.6f, cinematics.globalLight.intensity, 3);

            EngineHost.Wait(10);
            RunTo(1201, 1339);
            WaitUntil(() => Quest("floor boss") != null, 20);
            Assert.Equal("defeat jungle boss", Quest("floor boss").messageText.text);
            Assert.True(Player.transform.position.x >= 1239);
            EngineHost.Wait(1);
            Assert.True(cinematics.sbire1.activeSelf && cinematics.sbire2.activeSelf);

            Kill(cinematics.floorBoss);
            EngineHost.Wait(3);
            Assert.Equal("completed", Quest("floor boss").progressText.text);
            Assert.False(cinematics.sbire2.activeSelf);
            Assert.True(Player.transform.position.x <= 1241);
            RunTo(1346, 1339);
            var sound = cinematics.GetComponent<AudioSource>();
            WaitUntil(() => sound.clip.name == "teleport", 5);
            Assert.True(sound.isPlaying && sound.volume > 0);
            WaitUntil(() => ActiveScene == SceneBuilders.Levels[3], 10);
            Assert.Equal(SceneBuilders.Levels[3], ActiveScene);
            Assert.Equal(1050, PlayerPrefs.GetInt("XP")); // 1000 for the boss, 50 for the first kill
        }

        // L2, L3, L4: arriving from the level before, the player passes the level's last respawn point on the way to
        // its boss, which saves its spot; a death after it retries that level at that spot, on its floor.
        [Fact]
        public void LaterLevelsSaveAtTheirLastRespawnPointAndRetryThereAfterDeath()
        {
            PlayerPrefs.SetFloat("PlayerX", 883);
            PlayerPrefs.SetFloat("PlayerY", 507);
            // From a spot short of the point on the floor before it: level 3 climbs its steps to it.
            foreach (var (level, from, x, y) in new[] { (2, new Vector3(1034, 1339), 1094f, 1339f), (3, new Vector3(1234, 1999), 1324f, 2011f),
                         (4, new Vector3(829, 2461), 889f, 2461f) })
            {
                Load(SceneBuilders.Levels[level]);
                EngineHost.Wait(5);
                Assert.True(Player.GetComponent<PlayerMovement>().isPlayerAlive);
                Player.transform.position = from;
                EngineHost.SetAxis("Horizontal Move", 1);
                // A jump each time a step stops the run.
                for (var t = 0f; t < 20 && Player.transform.position.x < x + 1; t += 0.2f)
                {
                    EngineHost.Wait(0.2f);
                    if (Player.GetComponent<Rigidbody2D>().velocity.x < 1)
                    {
                        EngineHost.PressAction("Jump");
                    }
                }

                EngineHost.SetAxis("Horizontal Move", 0);
                Assert.Equal((x, y, SceneBuilders.Levels[level]),
                    (PlayerPrefs.GetFloat("PlayerX"), PlayerPrefs.GetFloat("PlayerY"), PlayerPrefs.GetString("CurrentFloor")));

                var dead = Player;
                dead.TakeDamage(1000);
                EngineHost.Submit();
                WaitUntil(() => Player != null && Player != dead, 10);
                EngineHost.Wait(1);
                Assert.Equal(SceneBuilders.Levels[level], ActiveScene);
                Assert.Equal(x, Player.transform.position.x);
                Assert.Equal(y, Player.transform.position.y, 1);
            }
        }

        // L2: entering the arena on the way to the boss starts three waves, each until all its enemies are killed;
        // the win gives 500 XP and opens the arena's door, also when an enemy outside the arena dies in the last wave.
        [Fact]
        public void ArenaSendsThreeWavesThenWinsAndOpensItsDoor()
        {
            PlayerPrefs.SetFloat("PlayerX", 930);
            PlayerPrefs.SetFloat("PlayerY", 1339);
            Load(SceneBuilders.Levels[2]);
            EngineHost.Wait(3);
            var door = FindObject("Arena Door");
            var outsider = SceneBuilders.LevelEnemy("Compi", "Compi", 60, new Vector3(700, 1339, 0));
            RunTo(951, 1339);
            foreach (var (count, progress) in new[] { (2, "0/3"), (1, "1/3"), (1, "2/3") })
            {
                var wave = UnityEngine.Object.FindObjectsOfType<RunningBladeIa>();
                Assert.Equal(count, wave.Length);
                Assert.All(wave, blade => Assert.StartsWith("[BOSS] ", blade.name));
                foreach (var blade in wave)
                {
                    Assert.Equal(progress, Quest("arena").progressText.text);
                    Assert.Equal(1344, door.transform.position.y);
                    Kill(blade.gameObject);
                    if (progress == "2/3")
                    {
                        Kill(outsider);
                    }

                    EngineHost.Wait(2.6f);
                }
            }

            Assert.Null(FindObject("Arena"));
            Assert.Equal("completed", Quest("arena").progressText.text);
            Assert.Equal(585, Player.CurrentXp); // 500 for the arena, 50 for the first kill, 35 for the enemy outside
            EngineHost.Wait(4);
            Assert.Equal(1348, door.transform.position.y, 1);
        }

        // L3: arriving from below the player rises to y 2000; the water boss's end saves the stats, throws the player
        // up and loads level 4.
        [Fact]
        public void Level3RisesThenWaterBossEndLeadsToLevel4()
        {
            Load(SceneBuilders.Levels[3]);
            var cinematics = Find<Level3Cinematics>();
            Assert.Equal(0, cinematics.globalLight.intensity);
            WaitUntil(() => Player.transform.position.y >= 2000, 5);
            EngineHost.Step();
            Assert.True(cinematics.startTrapdoors[0].GetComponent<BoxCollider2D>().enabled);
            Assert.True(Player.GetComponent<PlayerMovement>().isPlayerAlive);

            RunTo(1371, 2011);
            WaitUntil(() => Quest("floor boss") != null, 5);
            Assert.Equal("defeat water boss", Quest("floor boss").messageText.text);
            EngineHost.Wait(3);
            Kill(cinematics.waterBoss);
            EngineHost.Step();
            Assert.Equal("completed", Quest("floor boss").progressText.text);
            WaitUntil(() => PlayerAnimator.GetBool("Thrown"), 10);
            Assert.Equal(1000, PlayerPrefs.GetInt("XP"));
            WaitUntil(() => ActiveScene == SceneBuilders.Levels[4], 5);
            Assert.Equal(SceneBuilders.Levels[4], ActiveScene);
        }

        // L4: arriving from below the player rises to y 2493; the final boss's death plays the credits and, 97 s
        // later, the start menu shows the stats.
        [Fact]
        public void FinalBossDeathPlaysCreditsThenStartMenuShowsStats()
        {
            Load(SceneBuilders.Levels[4]);
            var cinematics = Find<Level4Cinematics>();
            WaitUntil(() => Player.transform.position.y >= 2493, 5);
            EngineHost.Step();
            Assert.True(cinematics.startTrapdoors[0].GetComponent<BoxCollider2D>().enabled);

            RunTo(1641, 2461);
            WaitUntil(() => Quest("the end ?") != null, 5);
            Assert.Equal("defeat final boss", Quest("the end ?").messageText.text);
            EngineHost.Wait(1.6f);
            Assert.True(cinematics.finalBoss.GetComponent<FinalBossScript>().HasBossStarted);

            var (hud, quest) = (Find<HudScript>(), Quest("the end ?"));
            // The boss dies near the TV, so the TV's break sound plays on the cinematic's source during the boss
            // music's fade, which lets it play.
            WaitUntil(() => cinematics.finalBoss.transform.position.x <= 1671, 10);
            Kill(cinematics.finalBoss);
            var sound = cinematics.GetComponent<AudioSource>();
            WaitUntil(() => sound.clip.name == "tv break", 5);
            EngineHost.Wait(1.5f);
            Assert.True(sound.isPlaying);
            WaitUntil(() => cinematics.tfpCanvas.activeSelf, 20);
            Assert.False(hud.gameObject.activeSelf);
            Assert.Equal("completed", quest.progressText.text);
            Assert.Equal(1, EngineHost.TriggerCount(cinematics.bossTv.GetComponent<Animator>(), "Break"));
            Assert.Null(Find<PlayerSystem>());
            WaitUntil(() => cinematics.creditsHud.activeSelf, 5);
            Assert.Equal(1, PlayerPrefs.GetInt("hasFinishedGame"));
            Assert.Equal("credits music", cinematics.GetComponent<AudioSource>().clip.name);

            WaitUntil(() => ActiveScene == "Start Menu", 100);
            EngineHost.Wait(1);
            Assert.Equal("general", Find<StatsScript>().titleText.text);
            Assert.Contains("enemies killed: 1", Find<StatsScript>().statsText.text);
            Assert.Equal(2, PlayerPrefs.GetInt("hasFinishedGame"));
        }

        // L5: the music plays from the scene's start; the level 0 intro stops it while fading it, plays it again
        // after its screen, and it fades out at 0.4/s for the boss, as the cinematic's own sound does.
        [Fact]
        public void MusicPlaysFromStartStopsForIntroPlaysAfterItAndFadesOutForBoss()
        {
            EngineHost.LoadScene(SceneBuilders.Levels[0]);
            var music = Find<BackgroundMusicScript>().GetComponent<AudioSource>();
            Assert.True(music.isPlaying);
            EngineHost.Step();
            var cinematics = Find<Level0Cinematics>();
            var own = cinematics.GetComponent<AudioSource>();
            Assert.False(music.isPlaying);
            EngineHost.Wait(2.5f);
            Assert.Equal(0.8f, music.volume, 1); // 0.4/s at time scale 0.2
            WaitUntil(() => !cinematics.beginCinematicScreen.activeSelf, 10);
            Assert.True(music.isPlaying);
            Assert.Equal(1f, music.volume);

            EngineHost.Wait(25);
            RunTo(941, -144);
            var (musicVolume, ownVolume) = (music.volume, own.volume);
            EngineHost.Wait(1);
            Assert.Equal(0.4f, musicVolume - music.volume, 2);
            Assert.Equal(0.4f, ownVolume - own.volume, 2);
            EngineHost.Wait(1.5f);
            Assert.False(music.isPlaying);
            Assert.Equal(1f, music.volume);
            Assert.False(own.isPlaying);
            WaitUntil(() => own.isPlaying, 3);
            Assert.Equal("boss music", own.clip.name);
            Assert.Equal(0.2f, own.volume);
        }

        // B1: started by its cinematic on level 1's second floor the Giant Worm chases with its segments, summons a
        // worm, rises and is stunned when hit, hurts the player it meets (15), dives into the ground making a dig hole
        // that lasts one loop, and dies with its segments through dieEvent.
        [Fact]
        public void GiantWormAttacksDigsThenDiesWithItsSegments()
        {
            PlayerPrefs.SetFloat("PlayerX", 931);
            PlayerPrefs.SetFloat("PlayerY", -144);
            Load(SceneBuilders.Levels[1]);
            var worm = Find<Level1Cinematics>().firstBoss.GetComponent<GiantWormIa>();
            var body = worm.body1;
            EngineHost.Wait(3.5f);
            RunTo(991, 507);
            WaitUntil(() => worm.GetComponent<SpriteRenderer>().material == worm.attackMat, 15);
            Assert.True(Vector3.Distance(body.transform.position, worm.transform.position) < 2);
            WaitUntil(() => Find<WormIa>() != null, 15);
            Assert.NotNull(Find<WormIa>());

            var system = worm.GetComponent<EnnemySystem>();
            var y = worm.transform.position.y;
            system.TakeDamage(20);
            system.TakeDamage(20);
            EngineHost.Wait(0.5f);
            Assert.Equal(180, system.WhatIsCurrentHealth());
            Assert.True(worm.transform.position.y > y + 3);
            // The player steps away, then into the rising worm.
            Player.transform.position = worm.transform.position + new Vector3(10, 0, 0);
            EngineHost.Step();
            Player.transform.position = worm.transform.position;
            EngineHost.Step();
            Assert.Equal(85, Player.WhatIsCurrentHealth());

            WaitUntil(() => FindObject("Dig Hole(Clone)") != null, 90);
            // Where the diving head meets the floor's top (y 506).
            var hole = FindObject("Dig Hole(Clone)");
            Assert.Equal(worm.transform.position.x, hole.transform.position.x);
            Assert.InRange(hole.transform.position.y, 505.5f, 506);
            EngineHost.Wait(0.9f);
            Assert.False(hole == null);
            EngineHost.Wait(0.2f);
            Assert.True(hole == null);

            Kill(worm.gameObject);
            EngineHost.Step();
            Assert.True(body == null);
            Assert.Equal(1000, Player.CurrentXp);
            Assert.Equal("completed", Quest("floor boss").progressText.text);
            EngineHost.Wait(2);
            Assert.Null(FindObject("Giant Worm"));
        }

        // B1: the Giant Worm's sideways sweep heads for a player who keeps 5 to its right.
        [Fact]
        public void GiantWormSweepsTowardThePlayer()
        {
            PlayerPrefs.SetFloat("PlayerX", 931);
            PlayerPrefs.SetFloat("PlayerY", -144);
            Load(SceneBuilders.Levels[1]);
            var worm = Find<Level1Cinematics>().firstBoss.GetComponent<GiantWormIa>();
            var sprite = worm.GetComponent<SpriteRenderer>();
            EngineHost.Wait(3.5f);
            RunTo(991, 507);
            var sweep = 0f;
            for (var t = 0f; t < 120 && Mathf.Abs(sweep) < 0.5f; t += EngineHost.FrameTime)
            {
                var idle = sprite.material != worm.attackMat;
                Player.transform.position = new Vector3(worm.transform.position.x + 5, 507, 0);
                EngineHost.Step();
                var x = worm.transform.position.x;
                if (idle && sprite.material == worm.attackMat)
                {
                    // Still attacking 0.2 s on: how far it went sideways in that time.
                    EngineHost.Wait(0.2f);
                    sweep = sprite.material == worm.attackMat ? worm.transform.position.x - x : 0;
                }
            }

            Assert.True(sweep > 0.5f);
        }

        // B2: spawned as a wave, the Running Blade wakes near the player, shoots (35) and slams the ground with two
        // shockwaves (25, 0.8 s), but never jumps into a wall 1.2 ahead; as a [BOSS] it dies through onBossDie with 800 XP.
        [Fact]
        public void RunningBladeShootsSlamsAndDiesAsBoss()
        {
            PlayerPrefs.SetFloat("PlayerX", 600);
            PlayerPrefs.SetFloat("PlayerY", 1);
            PlayerPrefs.SetInt("hasGame", 1);
            PlayerPrefs.SetInt("PlayerHealth", 1000);
            Load(SceneBuilders.Levels[2]);
            EnemySpawner spawner = null;
            EngineHost.Build(() =>
            {
                spawner = new GameObject("Spawner", typeof(EnemySpawner)).GetComponent<EnemySpawner>();
                spawner.transform.position = new Vector3(630, 1, 0);
                spawner.enemiesToSpawn = new[] { EngineHost.MakePrefab(SceneBuilders.RunningBlade("Running Blade", Vector3.zero)) };
                spawner.enemiesToSpawn[0].GetComponent<RunningBladeIa>().isBoss = true;
            });
            spawner.InstantiateEnemy(0);
            var blade = Find<RunningBladeIa>();
            var died = 0;
            blade.onBossDie.AddListener(() => died++);
            EngineHost.Wait(1);
            Assert.True(blade.GetComponent<Animator>().GetBool("Wake"));

            WaitUntil(() => Find<ProjRnbScript>() != null, 10);
            EngineHost.Wait(1);
            Assert.Equal(965, Player.WhatIsCurrentHealth());
            WaitUntil(() => blade.GetComponent<Animator>().GetBool("Jumping"), 15);
            WaitUntil(() => Find<GpEffectScript>() != null, 2);
            var waves = UnityEngine.Object.FindObjectsOfType<GpEffectScript>();
            Player.transform.position = blade.transform.position + new Vector3(4, 0, 0);
            EngineHost.Wait(0.3f);
            Assert.Equal(2, waves.Length);
            Assert.Equal(940, Player.WhatIsCurrentHealth());
            EngineHost.Wait(0.6f);
            Assert.All(waves, wave => Assert.True(wave == null));

            // Still on the player, who stands with their back to a wall, it would jump right (the sign of no speed): a wall
            // 1.2 that way keeps it to its shots.
            Player.transform.position = blade.transform.position;
            foreach (var x in new[] { -1, 1.2f })
            {
                var wall = SceneBuilders.Make("Wall", null, typeof(BoxCollider2D));
                wall.tag = "Foreground";
                wall.layer = LayerMask.NameToLayer("Foreground");
                wall.transform.position = blade.transform.position + new Vector3(x, 0, 0);
            }

            for (var t = 0f; t < 10; t += EngineHost.FrameTime)
            {
                EngineHost.Step();
                Assert.False(blade.GetComponent<Animator>().GetBool("Jumping"));
            }

            Assert.True(Player.WhatIsCurrentHealth() < 940);

            Kill(blade.gameObject);
            Kill(blade.gameObject);
            Assert.Equal(1, died);
            Assert.Equal(800, Player.CurrentXp);
        }

        // B3: the jungle boss is pushed in for 2 s before it starts; hits stun it 1 s; its death fires dieEvent with
        // 1000 XP; its life label reads mirrored.
        [Fact]
        public void JungleBossDropsInThenStunsAndDiesThroughItsEvent()
        {
            PlayerPrefs.SetFloat("PlayerX", 1190);
            PlayerPrefs.SetFloat("PlayerY", 1339);
            Load(SceneBuilders.Levels[2]);
            var boss = Find<JungleBossIa>();
            var system = boss.GetComponent<EnnemySystem>();
            RunTo(1201, 1339);
            WaitUntil(() => boss.GetComponent<Rigidbody2D>().velocity.x < 0, 10);
            var pushedAt = Time.time;
            WaitUntil(() => boss.HasBossStarted, 5);
            Assert.Equal(2, Time.time - pushedAt, 1);
            Assert.Equal(1268, boss.transform.position.x, 0);
            Assert.Equal("200/200 \\", boss.GetComponentInChildren<TextMeshPro>().text);

            system.TakeDamage(20);
            system.TakeDamage(20);
            EngineHost.Wait(1.1f);
            system.TakeDamage(20);
            EngineHost.Step();
            Assert.Equal("160/200 \\", boss.GetComponentInChildren<TextMeshPro>().text);
            EngineHost.Wait(1.1f);
            Kill(boss.gameObject);
            Assert.Equal(1000, Player.CurrentXp);
            EngineHost.Wait(2);
            Assert.Equal("completed", Quest("floor boss").progressText.text);
        }

        // B4: the water boss starts 2.7 s after its anger; its tentacle bleeds 4 lower without "Hit"; the boss's death
        // fires dieEvent with 1000 XP, it stays for its 30 s, and the end makes the tentacle strike.
        [Fact]
        public void WaterBossStartsAfterAngerAndItsEndMakesTentacleStrike()
        {
            Load(SceneBuilders.Levels[3]);
            EngineHost.Wait(2.5f);
            var boss = Find<WaterBossScript>();
            var tentacle = boss.smallTentacle;
            RunTo(1371, 2011);
            WaitUntil(() => boss.GetComponent<Animator>().GetBool("Angry"), 5);
            var angryAt = Time.time;
            WaitUntil(() => boss.HasBossStarted, 5);
            Assert.Equal(2.7f, Time.time - angryAt, 1);
            Assert.False(boss.GetComponent<Animator>().GetBool("Angry"));

            tentacle.GetComponent<EnnemySystem>().TakeDamage(20);
            Assert.Equal(80, tentacle.GetComponent<EnnemySystem>().WhatIsCurrentHealth());
            Assert.Equal(0, EngineHost.TriggerCount(tentacle.GetComponent<Animator>(), "Hit"));
            Assert.Equal(tentacle.transform.position.y - 4, FindObject("Tentacle Blood(Clone)").transform.position.y);

            Kill(boss.gameObject);
            Assert.Equal(1000, Player.CurrentXp);
            EngineHost.Wait(2);
            Assert.True(boss.GetComponent<Animator>().GetBool("Angry"));
            Assert.Equal(1, EngineHost.TriggerCount(tentacle.GetComponent<Animator>(), "Attack"));
            EngineHost.Wait(2);
            Assert.False(boss == null);
        }

        // B5: silent until level 4 starts it, the final boss warns with "!" and attacks: a jump, a Compi summon, a rush
        // that throws the player (20) and two lasers lasting 2 s; its death launches the credits.
        [Fact]
        public void FinalBossWarnsThenJumpsSummonsRushesAndFiresLasers()
        {
            PlayerPrefs.SetInt("hasGame", 1);
            PlayerPrefs.SetInt("PlayerHealth", 1000);
            Load(SceneBuilders.Levels[4]);
            EngineHost.Wait(2.5f);
            var boss = Find<FinalBossScript>();
            var animator = boss.GetComponent<Animator>();
            Assert.Equal(0, boss.GetComponent<AudioSource>().volume);
            RunTo(1641, 2461);
            WaitUntil(() => boss.HasBossStarted, 5);
            WaitUntil(() => UnityEngine.Object.FindObjectsOfType<TextMeshPro>().Any(t => t.text == "!"), 5);

            bool jumped = false, thrown = false;
            float rush = 0, longestRush = 0;
            FinalBossLaserScript[] lasers = null;
            for (var t = 0f; t < 60 && !(jumped && thrown && lasers != null && Find<CompiIa>() != null && rush == 0); t += EngineHost.FrameTime)
            {
                var health = Player.WhatIsCurrentHealth();
                EngineHost.Step();
                jumped |= animator.GetBool("Attack_Jump");
                if (!thrown && PlayerAnimator.GetBool("Thrown"))
                {
                    thrown = true;
                    Assert.Equal(health - 20, Player.WhatIsCurrentHealth());
                }

                var shot = UnityEngine.Object.FindObjectsOfType<FinalBossLaserScript>();
                lasers ??= shot.Length == 2 ? shot : null;
                rush = animator.GetBool("Attack_Rush") ? rush + EngineHost.FrameTime : 0;
                longestRush = Mathf.Max(longestRush, rush);
            }

            Assert.True(jumped && thrown);
            // A charge runs until the boss slows down, not a fixed 0.2 s.
            Assert.True(longestRush > 0.5f, $"rush {longestRush}");
            Assert.True(Find<CompiIa>().IsSbire);
            Assert.NotNull(lasers);
            EngineHost.Wait(2);
            Assert.All(lasers, laser => Assert.True(laser == null));

            Kill(boss.gameObject);
            EngineHost.Wait(1.6f);
            Assert.False(boss.enabled);
        }
    }
}
