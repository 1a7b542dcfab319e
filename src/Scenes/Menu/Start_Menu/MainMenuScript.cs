/*
 * Runs the start menu: it swaps which panel is active, moves the EventSystem selection to each
 * panel's main button, and reads and writes PlayerPrefs flags to choose between continuing and
 * starting over. Start checks hasGame and hasFinishedGame, then either relabels the main button
 * or, after a finished run, opens the stats panel once. Each Show method deactivates mainPanel,
 * and each Hide method reactivates it and reselects the main button. Levels load through the
 * LevelLoader on the game manager that GlobalVariables returns. ClearPlayerData resets progress
 * but keeps display, volume and control settings.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UI_Elements.Loading;
using UI_Elements.Stats;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Scenes.Menu.Start_Menu
{
    public class MainMenuScript : MonoBehaviour
    {
        /// <summary>
        /// Found once in Start and used by ContinueGame, ShowContinueRestart and ClearPlayerData,
        /// so the scene needs a GlobalVariables object.
        /// </summary>
        private GlobalVariables _globalVariables;
        /// <summary>
        /// Each *UiMainButton field gets the selection when its panel opens; the main one's child
        /// text is also relabelled.
        /// </summary>
        public GameObject mainMenuUiMainButton;
        public GameObject optionsMenuUiMainButton;
        public GameObject statsMenuUiMainButton;
        public GameObject creditsUiMainButton;
        public GameObject continueRestartUiMainButton;
        public GameObject newGameUiMainButton;
        
        [Space(10)]
        public GameObject optionsPanel;
        public GameObject mainPanel;
        public GameObject statsPanel;
        public GameObject creditsPanel;
        public GameObject continueRestartPanel;
        public GameObject newGamePanel;

        private void Start()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();

            EventSystem.current.SetSelectedGameObject(mainMenuUiMainButton);

            // A missing key reads as 0, so a first launch also shows ' new game', leading space
            // included.
            if (PlayerPrefs.GetInt("hasGame", 0) != 1)
            {
                mainMenuUiMainButton.GetComponentInChildren<TextMeshProUGUI>().text = " new game";
            }

            // Only the value 1 opens the stats screen; DelayedStatsMenu then writes 2, so it opens
            // once per finished run.
            if (PlayerPrefs.GetInt("hasFinishedGame", 0) != 1) return;
            
            StartCoroutine(DelayedStatsMenu());
        }

        private IEnumerator DelayedStatsMenu()
        {
            yield return new WaitForSeconds(0.5f);
            
            ShowStatsMenu();
            
            PlayerPrefs.SetInt("hasFinishedGame", 2);
            // hasGame 0 makes the next ShowContinueRestart reset the data and load the first
            // level.
            PlayerPrefs.SetInt("hasGame", 0);
            // includeInactive is true because ShowStatsMenu has just deactivated mainPanel, and
            // the default lookup skips inactive objects.
            mainMenuUiMainButton.GetComponentInChildren<TextMeshProUGUI>(true).text = " new game";
            yield return null;
        }

        private void Update()
        {
            // Forced every frame, so a timeScale of 0 set elsewhere cannot freeze the menu or the
            // scaled 0.5 s wait in DelayedStatsMenu.
            Time.timeScale = 1;
        }

        public void Quit()
        {
            Application.Quit();
        }

        public void ShowOptionsMenu()
        {
            mainPanel.SetActive(false);
            optionsPanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(optionsMenuUiMainButton);
        }

        public void ShowStatsMenu()
        {
            mainPanel.SetActive(false);
            statsPanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(statsMenuUiMainButton);
            // StatsScript sits on the stats panel's parent and is reset to its general screen
            // every time the panel opens.
            statsPanel.transform.parent.GetComponent<StatsScript>().ChangeScreen("general");
        }
        public void ShowCredits()
        {
            mainPanel.SetActive(false);
            creditsPanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(creditsUiMainButton);
        }
        public void ContinueGame()
        {
            // Falls back to the first level when CurrentFloor was never stored.
            _globalVariables.GetGameManager().GetComponent<LevelLoader>().LoadLevel(PlayerPrefs.GetString("CurrentFloor", "0 - Beginning"));
        }
        
        public void ShowContinueRestart()
        {
            // With no saved game, progress is reset and the first level loads at once; any other
            // hasGame value opens the panel.
            if (PlayerPrefs.GetInt("hasGame", 0) == 0)
            {
                ClearPlayerData();
                _globalVariables.GetGameManager().GetComponent<LevelLoader>().LoadLevel("0 - Beginning");
                return;
            }

            mainPanel.SetActive(false);
            continueRestartPanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(continueRestartUiMainButton);
        }
        public void ShowNewGame()
        {
            continueRestartPanel.SetActive(false);
            mainPanel.SetActive(false);
            newGamePanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(newGameUiMainButton);
        }

        public void HideOptionsMenu()
        {
            mainPanel.SetActive(true);
            optionsPanel.SetActive(false);
            EventSystem.current.SetSelectedGameObject(mainMenuUiMainButton);
        }

        public void HideStatsMenu()
        {
            mainPanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(mainMenuUiMainButton);
            statsPanel.SetActive(false);
        }
        public void HideCredits()
        {
            mainPanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(mainMenuUiMainButton);
            creditsPanel.SetActive(false);
        }
        public void HideContinueRestart()
        {
            mainPanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(mainMenuUiMainButton);
            continueRestartPanel.SetActive(false);
        }
        public void HideNewGame()
        {
            // Goes back through ShowContinueRestart, so with hasGame 0 it resets the data and
            // loads the first level instead of showing the panel.
            ShowContinueRestart();
            newGamePanel.SetActive(false);
        }

        public void OpenBugReportUrl()
        {
            Application.OpenURL("https://YOUR_API_KEY@api.crittr.co/projects/YOUR_PROJECT_ID/reports");
        }

        public void ClearPlayerData()
        {
            // This removes every PlayerPrefs key, including hasFinishedGame and any keys not
            // rewritten below; the lines that follow restore the saved options and controls, then
            // the starting values.
            var options = new[] { "fullscreen", "quality", "vsync", "resolution" }.Where(PlayerPrefs.HasKey).ToDictionary(key => key, key => PlayerPrefs.GetInt(key));
            // Options are ints and volumes are floats, so each group is read with its own getter
            // before DeleteAll; the Where filter leaves a never-saved setting absent instead of
            // writing 0.
            var volumes = new[] { "musicVolume", "effectVolume" }.Where(PlayerPrefs.HasKey).ToDictionary(key => key, key => PlayerPrefs.GetFloat(key));
            PlayerPrefs.DeleteAll();
            foreach (var option in options) PlayerPrefs.SetInt(option.Key, option.Value);
            foreach (var volume in volumes) PlayerPrefs.SetFloat(volume.Key, volume.Value);
            // Runs after DeleteAll so the controls it stores are not wiped.
            _globalVariables.SaveControls();
            PlayerPrefs.SetInt("hasGame", 0);
            PlayerPrefs.SetFloat("PlayerX", 0);
            PlayerPrefs.SetFloat("PlayerY", 0);
            PlayerPrefs.SetFloat("PlayerZ", 0);
            PlayerPrefs.SetString("CurrentFloor", "0 - Beginning");
            PlayerPrefs.SetInt("arrows", 0);
            PlayerPrefs.SetInt("XP", 0);
            PlayerPrefs.SetInt("maxArrows", 5);
            PlayerPrefs.SetInt("maxHealth", 100);
            PlayerPrefs.SetInt("maxShield", 100);
            PlayerPrefs.SetInt("cacDamage", 20);
            PlayerPrefs.SetInt("bowDamage", 30);
        }
    }
}
