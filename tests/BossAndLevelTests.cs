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

        /// <summary>Runs right from 3 units before x until x is reached (a trigger box there starts a cinematic).</summary>
        private static void RunTo(float x)
        {
            Player.transform.position = new Vector3(x - 3, 1, 0);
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

            RunTo(961);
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

            RunTo(1036);
            WaitUntil(() => PlayerAnimator.GetBool("IsJumping"), 15);
            Assert.Equal(1041.66f, Player.transform.position.x, 0);
            WaitUntil(() => ActiveScene == SceneBuilders.Levels[1], 5);
            Assert.Equal(SceneBuilders.Levels[1], ActiveScene);
            Assert.Equal(850, PlayerPrefs.GetInt("XP")); // 800 for the boss, 50 for the first kill
            Assert.True(PlayerPrefs.GetInt("PlayerHealth") >= 50);
            Assert.Equal(20, PlayerPrefs.GetInt("cacDamage"));
        }
    }
}
