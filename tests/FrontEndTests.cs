using System;
using DiscordPresence;
using Scenes.Menu.Launch_Screen;
using UI_Elements.Loading;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FrontEndTests : GameTest
    {
        // F1: after the intro, Return opens the first level for a new player.
        [Fact]
        public void LaunchScreenOpensFirstLevelWithoutSavedGame()
        {
            PlayerPrefs.SetFloat("musicVolume", 0.5f);
            Load("Launch Screen");
            var launch = Find<LaunchScreenScript>();
            launch.musicMixer.GetFloat("volume", out var volume);
            Assert.Equal(-6.02f, volume, 2);
            Assert.Equal("Trying to escape the Tower", PresenceManager.Detail);
            Assert.Equal("gamepad required", FindObject("Disclaimer Title").GetComponent<TMPro.TMP_Text>().text);

            EngineHost.PressKey(KeyCode.Return);
            EngineHost.Step();
            Assert.False(launch.CanShowGUI);

            EngineHost.Wait(5);
            Assert.True(launch.startButton.activeSelf);
            EngineHost.PressKey(KeyCode.Return);
            EngineHost.Wait(3.5f);
            Assert.Equal("0 - Beginning", ActiveScene);
        }

        // F1: with a saved game the start menu opens; a pad's button works once its name says which pad it is.
        [Fact]
        public void LaunchScreenOpensStartMenuWithSavedGameFromPad()
        {
            PlayerPrefs.SetInt("hasGame", 1);
            EngineHost.SetJoystickNames(new string('x', 19));
            Load("Launch Screen");
            EngineHost.Wait(5);
            Assert.Equal("press <sprite index=110>to start", Find<LaunchScreenScript>().pressText.text);

            EngineHost.PressKey(KeyCode.JoystickButton2);
            EngineHost.Wait(3);
            Assert.Equal("Launch Screen", ActiveScene);

            EngineHost.PressKey(KeyCode.JoystickButton0);
            EngineHost.Wait(2.5f);
            Assert.Equal("Start Menu", ActiveScene);
        }

        // F4: the loading screen shows a tip, waits 0.6 s, then the bar follows the loading.
        [Fact]
        public void LoadingScreenShowsTipThenProgress()
        {
            Load("Launch Screen");
            var loader = Find<GameManager>().GetComponent<LevelLoader>();
            Time.timeScale = 0;
            loader.LoadLevel("Start Menu");
            Assert.Equal(1, Time.timeScale);
            EngineHost.Step();
            Assert.True(loader.loadingScreen.activeSelf);
            Assert.NotEqual("", loader.tipText.text);

            EngineHost.Wait(0.6f);
            EngineHost.Step();
            Assert.Equal("loading... 33%", loader.progressText.text);
            Assert.True(loader.slider.gameObject.activeSelf);
            EngineHost.Step(2);
            Assert.Equal("finishing... 100%", loader.progressText.text);
            Assert.Equal(1f, loader.slider.value);
            EngineHost.Step();
            Assert.Equal("Start Menu", ActiveScene);
        }
    }
}
