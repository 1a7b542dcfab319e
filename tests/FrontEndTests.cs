/*
 * These tests drive the launch screen, start menu, options, loading screen, pause and cheat input
 * through EngineHost, which steps frames, advances time and fakes keys, pads, focus, URL opening
 * and quitting. They then assert on PlayerPrefs, the active scene and UI state. Each test writes
 * the PlayerPrefs it depends on before calling Load, because the scene scripts read them as the
 * scene starts. After input, a Step or Wait is needed before asserting so that the scripts' Update
 * can consume it. Screen.resolutions is replaced in one test and restored in its finally block.
 */
using System;
using DiscordPresence;
using Scenes.Menu.Launch_Screen;
using Scenes.Menu.Start_Menu;
using Sprites._Main_character.Scripts;
using TMPro;
using UI_Elements.Loading;
using UI_Elements.Options;
using UI_Elements.Pause;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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

            // This Return comes during the intro. After one frame CanShowGUI is still false, so
            // this press is not the one that starts the game.
            EngineHost.PressKey(KeyCode.Return);
            EngineHost.Step();
            Assert.False(launch.CanShowGUI);

            // The start button is active only after this 5 s wait, and only the Return pressed
            // after that leads to the first level.
            EngineHost.Wait(5);
            Assert.True(launch.startButton.activeSelf);
            EngineHost.PressKey(KeyCode.Return);
            // With no hasGame key set, the second Return leads to the first level rather than the
            // start menu once the 3.5 s pass.
            EngineHost.Wait(3.5f);
            Assert.Equal("0 - Beginning", ActiveScene);
        }

        // F1: with a saved game the start menu opens; a pad's button works once its name says which pad it is.
        [Fact]
        public void LaunchScreenOpensStartMenuWithSavedGameFromPad()
        {
            PlayerPrefs.SetInt("hasGame", 1);
            // A 19-character pad name selects prompt sprite 110. JoystickButton0 starts on this
            // pad, while JoystickButton2 does nothing.
            EngineHost.SetJoystickNames(new string('x', 19));
            Load("Launch Screen");
            EngineHost.Wait(5);
            Assert.Equal("press <sprite index=110>to start", Find<LaunchScreenScript>().pressText.text);

            EngineHost.PressKey(KeyCode.JoystickButton2);
            EngineHost.Wait(3);
            // Still on the launch screen, so JoystickButton2 is not this pad's start button.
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
            // LoadLevel has to set timeScale back to 1 synchronously; the assertion runs before
            // any frame.
            Time.timeScale = 0;
            loader.LoadLevel("Start Menu");
            Assert.Equal(1, Time.timeScale);
            EngineHost.Step();
            Assert.True(loader.loadingScreen.activeSelf);
            Assert.NotEqual("", loader.tipText.text);

            // After the 0.6 s tip delay one frame shows 33%. Two more frames reach 100% with the
            // "finishing..." label, and the frame after that switches scenes.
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

        // F1: an Xbox pad (the last 19- or 33-character name wins) gets its prompt and button; once pressed,
        // the prompts no longer follow the pads.
        [Fact]
        public void LaunchScreenStartsFromXboxPadAndFreezesPrompts()
        {
            // Both names have qualifying lengths. The 33-character one comes last and decides the
            // prompt (sprite 128) and the start button (JoystickButton2).
            EngineHost.SetJoystickNames(new string('p', 19), new string('x', 33));
            Load("Launch Screen");
            EngineHost.Wait(5);
            var launch = Find<LaunchScreenScript>();
            Assert.Equal("press <sprite index=128>to start", launch.pressText.text);

            EngineHost.PressKey(KeyCode.JoystickButton2);
            EngineHost.Step();
            // The pads are removed right after the press. The prompt must not change, because
            // prompts stop following pads once start is pressed.
            EngineHost.SetJoystickNames();
            EngineHost.Step();
            Assert.Equal("press <sprite index=128>to start", launch.pressText.text);
            EngineHost.Wait(3);
            Assert.Equal("0 - Beginning", ActiveScene);
        }

        // F2: without a saved game the main button reads " new game" and starts the first level on fresh data; the
        // player's options and controls stay.
        [Fact]
        public void MainMenuStartsNewGameOnFreshData()
        {
            // cacDamage is progress data that a new game resets. musicVolume and fullscreen are
            // options that must survive it.
            PlayerPrefs.SetInt("cacDamage", 99);
            PlayerPrefs.SetFloat("musicVolume", 0.5f);
            PlayerPrefs.SetInt("fullscreen", 0);
            Load("Start Menu");
            Assert.Equal(" new game", FindObject("Continue Button Label").GetComponent<TMP_Text>().text);
            // The Up Arrow binding is saved before new game starts, so it has to outlive the data
            // reset.
            EngineHost.MapActionToKey("Jump", "Up Arrow");
            Find<GlobalVariables>().SaveControls();

            // With no saved game, Submit presses the selected " new game" button.
            EngineHost.Submit();
            Assert.Equal(20, PlayerPrefs.GetInt("cacDamage"));
            Assert.Equal(5, PlayerPrefs.GetInt("maxArrows"));
            // GetInt has a default of 1 here, so reading 0 shows the stored fullscreen value was
            // kept, not deleted.
            Assert.Equal((0.5f, 0), (PlayerPrefs.GetFloat("musicVolume"), PlayerPrefs.GetInt("fullscreen", 1)));
            // The live binding changes to Space after saving. Glyph 18 in the next scene proves
            // that scene loaded the saved Up Arrow binding, not the live one.
            EngineHost.MapActionToKey("Jump", "Space");
            EngineHost.Wait(2);
            Assert.Equal("0 - Beginning", ActiveScene);
            Assert.Equal("<sprite index=18>", Find<GlobalVariables>().GetGlyphText("Jump"));
        }

        // F2: with a saved game each panel opens and closes with its button selected; stats, quit, bug report.
        [Fact]
        public void MainMenuPanelsOpenAndCloseWithSelection()
        {
            PlayerPrefs.SetInt("hasGame", 1);
            PlayerPrefs.SetFloat("TimePlayed", 5400);
            Load("Start Menu");
            var m = Find<MainMenuScript>();
            // Each entry pairs a show/hide method with its panel and the button that must be
            // selected while the panel is open.
            var panels = new (Action show, Action hide, GameObject panel, GameObject button)[]
            {
                (m.ShowContinueRestart, m.HideContinueRestart, m.continueRestartPanel, m.continueRestartUiMainButton),
                (m.ShowOptionsMenu, m.HideOptionsMenu, m.optionsPanel, m.optionsMenuUiMainButton),
                (m.ShowStatsMenu, m.HideStatsMenu, m.statsPanel, m.statsMenuUiMainButton),
                (m.ShowCredits, m.HideCredits, m.creditsPanel, m.creditsUiMainButton),
            };
            // For every panel, showing it must hide the main panel and select its button, and
            // hiding it must restore the main panel and select mainMenuUiMainButton.
            foreach (var (show, hide, panel, button) in panels)
            {
                show();
                Assert.True(panel.activeSelf && !m.mainPanel.activeSelf);
                Assert.Equal(button, EngineHost.SelectedUiObject());
                hide();
                Assert.True(!panel.activeSelf && m.mainPanel.activeSelf);
                Assert.Equal(m.mainMenuUiMainButton, EngineHost.SelectedUiObject());
            }

            m.ShowStatsMenu();
            // 5400 s is 90 minutes, shown as "1h 30min".
            Assert.StartsWith("time played: 1h 30min", FindObject("Stats Text").GetComponent<TMP_Text>().text);
            m.ShowNewGame();
            Assert.Equal(m.newGameUiMainButton, EngineHost.SelectedUiObject());
            // Hiding the new-game panel goes back to the continue/restart panel, not to the main
            // panel.
            m.HideNewGame();
            Assert.True(m.continueRestartPanel.activeSelf && !m.newGamePanel.activeSelf);

            m.OpenBugReportUrl();
            // EngineHost records URL opens and quit requests instead of performing them. Single
            // requires exactly one opened URL.
            Assert.Single(EngineHost.OpenedUrls);
            m.Quit();
            Assert.True(EngineHost.QuitRequested);
        }

        // F2, F1: after the game is finished the stats open by themselves once, 0.5 s in, and the next game is new: the
        // next launch opens the start menu, whose new game clears the finished game's progress.
        [Fact]
        public void MainMenuShowsStatsOnceAfterGameIsFinished()
        {
            PlayerPrefs.SetInt("hasGame", 1);
            PlayerPrefs.SetInt("hasFinishedGame", 1);
            Load("Start Menu");
            var menu = Find<MainMenuScript>();
            // With timeScale at 0 the stats still open between 0.4 s and 0.6 s, so the 0.5 s delay
            // must not depend on scaled time.
            Time.timeScale = 0;
            EngineHost.Wait(0.4f);
            Assert.False(menu.statsPanel.activeSelf);
            EngineHost.Wait(0.2f);
            Assert.True(menu.statsPanel.activeSelf);
            // hasFinishedGame moves from 1 to 2 to mark the stats as already shown, and hasGame is
            // cleared, so the main button reads " new game".
            Assert.Equal(2, PlayerPrefs.GetInt("hasFinishedGame"));
            Assert.Equal(0, PlayerPrefs.GetInt("hasGame"));
            Assert.Equal(" new game", menu.mainMenuUiMainButton.GetComponentInChildren<TMP_Text>(true).text);

            // On a second load hasFinishedGame is 2, so the stats stay closed.
            Load("Start Menu");
            EngineHost.Wait(1);
            Assert.False(Find<MainMenuScript>().statsPanel.activeSelf);

            // hasGame is now 0, yet Return on the launch screen must open the start menu, unlike
            // the new-player case in the first test.
            Load("Launch Screen");
            EngineHost.Wait(5);
            EngineHost.PressKey(KeyCode.Return);
            EngineHost.Wait(2.5f);
            Assert.Equal("Start Menu", ActiveScene);
        }

        // F3: the options save the volumes (decibels in the mixers), the quality, both toggles and the resolution.
        [Fact]
        public void OptionsSaveAudioAndGraphicsSettings()
        {
            PlayerPrefs.SetInt("hasGame", 1);
            Load("Start Menu");
            Find<MainMenuScript>().ShowOptionsMenu();
            var options = Find<NewOptionsScript>();
            options.ChangeActivePanel("audio");
            Assert.Equal("100%", options.musicSliderValue.text);
            // Setting a slider value fires its listener, which stores the volume and updates its
            // label.
            options.musicsSlider.value = 0.5f;
            options.effectsSlider.value = 0.1f;
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("musicVolume"));
            Assert.Equal("10%", options.effectsSliderValue.text);
            options.musicMixer.GetFloat("volume", out var music);
            options.effectsMixer.GetFloat("volume", out var effects);
            // The mixers hold decibels: 20·log10(0.5) ≈ -6.02 and 20·log10(0.1) = -20.
            Assert.Equal(-6.02f, music, 2);
            Assert.Equal(-20f, effects, 2);

            options.ChangeActivePanel("graphics");
            // Submit presses the selected graphics button, the poor quality one. This stores
            // quality 0 and gives that button setQualitySprite.
            EngineHost.Submit();
            Assert.Equal(0, PlayerPrefs.GetInt("quality"));
            Assert.Equal(options.setQualitySprite, options.poorButton.GetComponent<Image>().sprite);
            options.fullScreenToggle.GetComponent<Toggle>().isOn = true;
            options.vsyncToggle.GetComponent<Toggle>().isOn = false;
            Assert.Equal(1, PlayerPrefs.GetInt("fullscreen"));
            Assert.Equal(0, QualitySettings.vSyncCount);
            // Stepping back one resolution gives 1920x1080. ApplyChanges stores it as index 2 of
            // Screen.resolutions and applies it fullscreen.
            options.SetPreviousResolution();
            Assert.Equal("1920x1080", options.resolutionText.text);
            options.ApplyChanges();
            Assert.Equal(2, PlayerPrefs.GetInt("resolution"));
            Assert.True(Screen.width == 1920 && Screen.fullScreen);
        }

        // F3: vsync turned off stays off when the graphics panel opens again and in the next scene; a saved resolution
        // past the end of the display's shorter list shows the first one.
        [Fact]
        public void OptionsKeepVSyncAndFitSavedResolutionToDisplay()
        {
            PlayerPrefs.SetInt("hasGame", 1);
            Load("Start Menu");
            Find<MainMenuScript>().ShowOptionsMenu();
            var options = Find<NewOptionsScript>();
            options.ChangeActivePanel("graphics");
            options.vsyncToggle.GetComponent<Toggle>().isOn = false;
            options.SetPreviousResolution();
            options.ApplyChanges();
            // Reopening the graphics panel must not turn vsync back on after it was switched off
            // and applied.
            options.ChangeActivePanel("graphics");
            Assert.False(options.vsyncToggle.GetComponent<Toggle>().isOn);

            var resolutions = Screen.resolutions;
            // Only two resolutions remain, so the index saved above points past the end and the
            // first entry, 1280x720, must be shown.
            Screen.resolutions = new[] { resolutions[0], resolutions[1] };
            try
            {
                Load("Start Menu");
                Find<MainMenuScript>().ShowOptionsMenu();
                options = Find<NewOptionsScript>();
                // This is checked before the graphics panel opens: the new scene must already have
                // vsync off in both the toggle and QualitySettings.
                Assert.Equal(("1280x720", false, 0), (options.resolutionText.text,
                    options.vsyncToggle.GetComponent<Toggle>().isOn, QualitySettings.vSyncCount));
                options.ChangeActivePanel("graphics");
                Assert.Equal("1280x720", options.resolutionText.text);
            }
            finally
            {
                // The full list is restored even if an assertion fails, because other tests read
                // Screen.resolutions.
                Screen.resolutions = resolutions;
            }
        }

        // F3: the glyphs follow the bindings; closing the remap screen saves them, the next scene loads them.
        [Fact]
        public void RemappedControlsAreSavedAndLoadedInNextScene()
        {
            PlayerPrefs.SetInt("hasGame", 1);
            Load("Start Menu");
            Find<MainMenuScript>().ShowOptionsMenu();
            var options = Find<NewOptionsScript>();
            options.ChangeActivePanel("controls");
            // The jump glyph starts at sprite 84 and becomes sprite 18 once Jump is bound to Up
            // Arrow and the remap screen closes.
            Assert.Equal("<sprite index=84> jump", options.jumpText.text);
            options.ShowRemapMenu();
            Assert.True(options.remapPanel.activeSelf && !options.mainPanel.activeSelf);

            EngineHost.MapActionToKey("Jump", "Up Arrow");
            options.HideRemapMenu();
            Assert.Equal("<sprite index=18> jump", options.jumpText.text);
            // An unknown panel name leaves the controls panel active.
            options.ChangeActivePanel("nothing");
            Assert.True(options.controlsPanel.activeSelf);

            // As in the new-game test, the live binding changes to Space after saving, so glyph 18
            // shows the new scene loaded the saved binding.
            EngineHost.MapActionToKey("Jump", "Space");
            Load("Start Menu");
            Assert.Equal("<sprite index=18>", Find<GlobalVariables>().GetGlyphText("Jump"));
        }

        // F5: the Pause action pauses (time and the player's input stop) and resumes.
        [Fact]
        public void PauseActionPausesAndResumes()
        {
            Load("1 - Dusty Desert");
            EngineHost.Wait(3);
            var pause = Find<PauseScript>();
            var animator = Find<PlayerSystem>().GetComponent<Animator>();
            EngineHost.PressAction("Pause");
            EngineHost.Step();
            Assert.True(pause.IsGameInPause() && pause.pauseScreen.activeSelf);
            Assert.Equal(0, Time.timeScale);
            Assert.Equal("Resume Button", EngineHost.SelectedUiObject().name);

            // The axis is held while paused and Speed must stay 0. With the axis still held, two
            // frames after resuming Speed must be positive.
            EngineHost.SetAxis("Horizontal Move", 1);
            EngineHost.Step();
            Assert.Equal(0, animator.GetFloat("Speed"));
            EngineHost.PressAction("Pause");
            EngineHost.Step(2);
            Assert.False(pause.IsGameInPause() || pause.pauseScreen.activeSelf);
            Assert.Equal(1, Time.timeScale);
            Assert.True(animator.GetFloat("Speed") > 0);
        }

        // F5: losing focus pauses a build, not the editor, nor twice; focus gives the selection back; a new
        // selection plays the click.
        [Fact]
        public void FocusLossPausesAndSelectionComesBackWithClick()
        {
            Load("1 - Dusty Desert");
            var pause = Find<PauseScript>();
            var click = Find<GameManager>().uiClickPlayer;
            // In the editor, losing focus must not pause.
            Application.isEditor = true;
            EngineHost.SetFocus(false);
            Assert.False(pause.IsGameInPause());

            Application.isEditor = false;
            EngineHost.SetFocus(false);
            Assert.True(pause.IsGameInPause());
            // Pausing selects a button, and the click plays on the next frame. After Stop, a frame
            // with the same selection must not replay it.
            EngineHost.Step();
            Assert.True(click.isPlaying);
            click.Stop();
            EngineHost.Step();
            Assert.False(click.isPlaying);

            var respawn = FindObject("Respawn Point Button");
            EventSystem.current.SetSelectedGameObject(respawn);
            EngineHost.Step();
            Assert.True(click.isPlaying);
            // The game is already paused, so this focus loss must not pause again. The selection
            // held at focus loss, Respawn Point Button, comes back on focus gain even though it
            // was changed meanwhile.
            EngineHost.SetFocus(false);
            EventSystem.current.SetSelectedGameObject(pause.pauseMainButton);
            EngineHost.SetFocus(true);
            Assert.Equal(respawn, EngineHost.SelectedUiObject());
        }

        // F5: the Pause action is ignored while the controls are being remapped and after the game is over.
        [Fact]
        public void PauseIgnoredWhileRemappingAndAfterGameOver()
        {
            Load("1 - Dusty Desert");
            var pause = Find<PauseScript>();
            pause.Pause();
            // The main options panel is activated before ShowRemapMenu so the remap screen opens
            // from it, as in the options test. Pause must then be ignored until HideRemapMenu.
            pause.optionsScript.mainPanel.SetActive(true);
            pause.optionsScript.ShowRemapMenu();
            EngineHost.PressAction("Pause");
            EngineHost.Step();
            Assert.True(pause.IsGameInPause());
            pause.optionsScript.HideRemapMenu();
            EngineHost.PressAction("Pause");
            EngineHost.Step();
            Assert.False(pause.IsGameInPause());

            // After EndGame, timeScale is 0.3 and the Pause action leaves it there without
            // pausing.
            Find<GameManager>().EndGame();
            EngineHost.PressAction("Pause");
            EngineHost.Step();
            Assert.False(pause.IsGameInPause());
            Assert.Equal(0.3f, Time.timeScale);
        }

        // F6: typing "checkpoint 1 2" in a level saves that checkpoint; continuing opens it at (271, 525).
        [Fact]
        public void CheatCheckpointIsSavedAndContinued()
        {
            Load("0 - Beginning");
            EngineHost.Step();
            var saving = Find<GlobalVariables>().GetHud().savingText;
            // "checkpoint 1 2" saves floor "1 - Dusty Desert" and fires the Save trigger on the
            // HUD's saving text exactly once.
            EngineHost.TypeText("checkpoint 1 2");
            EngineHost.Step();
            Assert.Equal(1, PlayerPrefs.GetInt("hasGame"));
            Assert.Equal("1 - Dusty Desert", PlayerPrefs.GetString("CurrentFloor"));
            Assert.Equal(1, EngineHost.TriggerCount(saving, "Save"));

            Load("Start Menu");
            // The first Submit presses the main button for a saved game, and the second presses
            // the button selected in the panel it opens.
            EngineHost.Submit();
            EngineHost.Submit();
            EngineHost.Wait(1.5f);
            Assert.Equal("1 - Dusty Desert", ActiveScene);
            var position = Find<PlayerSystem>().transform.position;
            // x must match exactly. y may lie anywhere from 500 to 525, which leaves room for the
            // player to fall after spawning at 525.
            Assert.Equal(271, position.x);
            Assert.InRange(position.y, 500, 525);
        }

        // F6: letters over several frames, Backspace and Enter; in a later level the cheats save through its own
        // GameManager and HUD.
        [Fact]
        public void CheatTypingRulesInLaterLevel()
        {
            Load("0 - Beginning");
            // Loading a second level means the cheat has to work through this level's GameManager
            // and HUD.
            Load("1 - Dusty Desert");
            EngineHost.Step();
            // The capital C is accepted, and the backspace removes the 9, so checkpoint 0 8 is
            // saved with PlayerX 931.
            EngineHost.TypeText("Checkpoint 0 9\b8");
            EngineHost.Step();
            Assert.Equal(931, PlayerPrefs.GetFloat("PlayerX"));
            Assert.Equal(1, EngineHost.TriggerCount(Find<GlobalVariables>().GetHud().savingText, "Save"));

            // The newline ends the input after "checkpoint 4", so " 3" makes no command and
            // CurrentFloor stays at the earlier save.
            EngineHost.TypeText("checkpoint 4\n 3");
            EngineHost.Step();
            Assert.Equal("0 - Beginning", PlayerPrefs.GetString("CurrentFloor"));
            // The same command split over two frames works and saves "4 - Frosty Falls".
            EngineHost.TypeText("checkpoint 4 ");
            EngineHost.Step();
            EngineHost.TypeText("3");
            EngineHost.Step();
            Assert.Equal("4 - Frosty Falls", PlayerPrefs.GetString("CurrentFloor"));
        }
    }
}
