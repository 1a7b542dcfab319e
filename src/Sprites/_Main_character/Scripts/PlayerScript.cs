/*
 * On scene start, the shared GUI is hidden and an overview screen is shown; its panel then fades
 * out, and only after that can play begin. While playing and not paused, Update adds frame time to
 * a persistent total in PlayerPrefs and to a per-level timer shown on the HUD. Time-based local
 * quests are checked each time the total grows by at least a tenth of an hour. Death-based quests
 * are checked once, when the fade ends. Each quest is granted at most once, recorded by its own
 * PlayerPrefs flag, and each check grants at most one quest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Sprites._Main_character.Scripts
{
    public class PlayerScript : MonoBehaviour
    {
        private GlobalVariables _globalVariables;
        public GameObject overviewScreen;
        public GameObject overviewPanel;
        /// <summary>
        /// Stays false until the StartPlaying fade completes, and Update does nothing while it is
        /// false.
        /// </summary>
        internal bool CanPlay;
        private float _currentLevelTime;
        /// <summary>
        /// Total played time in hours at the last reward check. Update compares against it so the
        /// check runs only every 0.1 hour (6 minutes of play).
        /// </summary>
        private float _lastHourPlayed;

        private void Start()
        {
            // Looked up once here; every later method uses it without a null check.
            _globalVariables = FindObjectOfType<GlobalVariables>();
            if (_globalVariables.GetGui() != null)
            {
                _globalVariables.GetGui().SetActive(false);
            }

            overviewScreen.SetActive(true);
            CanPlay = false;
            
            // TimePlayed is stored in seconds, so dividing by 3600 gives hours; for example, 5400
            // seconds becomes 1.5.
            _lastHourPlayed = PlayerPrefs.GetFloat("TimePlayed", 0) / 3600;
            StartCoroutine(StartPlaying());
        }

        private void Update()
        {
            // While paused or before the fade ends, neither timer advances.
            if (!CanPlay || _globalVariables.GetPauseScreen().IsGameInPause()) return;
            // The total is read and written back every frame, so it carries over between scenes
            // and sessions.
            PlayerPrefs.SetFloat("TimePlayed", PlayerPrefs.GetFloat("TimePlayed", 0) + Time.deltaTime);
            _currentLevelTime += Time.deltaTime;

            // The cast truncates, so 12.9 seconds shows as "time: 12".
            _globalVariables.GetHud().timeText.text = "time: " + (int) _currentLevelTime;
            // Example: if the last check was at 1.0 h, then at 1.05 h the difference of 0.05 is
            // under 0.1 and nothing happens. At 1.1 h the check runs and 1.1 becomes the new
            // baseline.
            if (Math.Abs(PlayerPrefs.GetFloat("TimePlayed", 0) / 3600 - _lastHourPlayed) < 0.1f) return;
            _lastHourPlayed = PlayerPrefs.GetFloat("TimePlayed", 0) / 3600;
            CheckForTimeRewards();
        }
        
        private IEnumerator StartPlaying()
        {
            yield return new WaitForSeconds(2);
            // Each frame lowers alpha by 0.1 until it drops below zero, so from an alpha of 1 the
            // fade takes about ten or eleven frames, however long those frames are.
            while (overviewPanel.GetComponent<Image>().color.a >= 0f)
            {
                overviewPanel.GetComponent<Image>().color = new Color(
                    overviewPanel.GetComponent<Image>().color.r, overviewPanel.GetComponent<Image>().color.g,
                    overviewPanel.GetComponent<Image>().color.b, overviewPanel.GetComponent<Image>().color.a - 0.1f);
                yield return null;
            }

            // Only from here does Update start counting time and checking rewards.
            CanPlay = true;
            overviewScreen.SetActive(false);
            if (_globalVariables.GetGui() != null)
            {
                _globalVariables.GetGui().SetActive(true);
            }

            // Death quests are evaluated only here, once per run of Start after the fade.
            CheckForDeathRewards();
        }
        
        /// <summary>
        /// Thresholds are tested in ascending order, and the method returns after the first grant.
        /// A player who first reaches 3 hours with nothing claimed gets the 1-hour quest now, the
        /// 2-hour quest at the next 0.1-hour check, and the 3-hour quest at the one after.
        /// </summary>
        private void CheckForTimeRewards()
        {
            if (PlayerPrefs.GetInt("TimePlayed_1", 0) != 1 && PlayerPrefs.GetFloat("TimePlayed", 0) / 3600 >= 1)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("start me up", "play an hour");
                _globalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("TimePlayed_1", 1);
                return;
            }
            
            if (PlayerPrefs.GetInt("TimePlayed_2", 0) != 1 && PlayerPrefs.GetFloat("TimePlayed", 0) / 3600 >= 2)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("a real gamer", "play 2 hours");
                _globalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("TimePlayed_2", 1);
                return;
            }
            
            
            if (PlayerPrefs.GetInt("TimePlayed_3", 0) != 1 && PlayerPrefs.GetFloat("TimePlayed", 0) / 3600 >= 3)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("annnnd 3 !", "play 3 hours");
                _globalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("TimePlayed_3", 1);
                return;
            }
            
            
            // Flag keys are numbered by tier order, not by hours, so TimePlayed_4 marks the 5-hour
            // quest.
            if (PlayerPrefs.GetInt("TimePlayed_4", 0) != 1 && PlayerPrefs.GetFloat("TimePlayed", 0) / 3600 >= 5)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("tryharder", "play 5 hours");
                _globalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("TimePlayed_4", 1);
                return;
            }
            
            
            if (PlayerPrefs.GetInt("TimePlayed_5", 0) != 1 && PlayerPrefs.GetFloat("TimePlayed", 0) / 3600 >= 12)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("half a day", "play 12 hours");
                _globalVariables.GetXpSystem().NewXpMessage(300, "local quest completed");
                PlayerPrefs.SetInt("TimePlayed_5", 1);
                return;
            }
            
            
            // The last tier needs no return because nothing follows it.
            if (PlayerPrefs.GetInt("TimePlayed_6", 0) != 1 && PlayerPrefs.GetFloat("TimePlayed", 0) / 3600 >= 24)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("wait... what ?", "play during 24 hours");
                _globalVariables.GetXpSystem().NewXpMessage(400, "local quest completed");
                PlayerPrefs.SetInt("TimePlayed_6", 1);
            }
        }

        /// <summary>
        /// Uses the same one-grant-per-call pattern as the time quests. Since it runs only once per
        /// Start, a backlog of unclaimed death quests is paid out one per scene start.
        /// </summary>
        private void CheckForDeathRewards()
        {
            // The first tier only requires any death recorded at all, that is, a count above zero.
            if (PlayerPrefs.GetInt("DeathCount_1", 0) == 0 && PlayerPrefs.GetInt("DeathCount", 0) > 0)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("the first death", "die 1 time");
                _globalVariables.GetXpSystem().NewXpMessage(50, "local quest completed");
                PlayerPrefs.SetInt("DeathCount_1", 1);
                return;
            }

            if (PlayerPrefs.GetInt("DeathCount_2", 0) == 0 && PlayerPrefs.GetInt("DeathCount", 0) >= 10)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("another one bites the dust", "die 10 times");
                _globalVariables.GetXpSystem().NewXpMessage(50, "local quest completed");
                PlayerPrefs.SetInt("DeathCount_2", 1);
                return;
            }

            if (PlayerPrefs.GetInt("DeathCount_3", 0) == 0 && PlayerPrefs.GetInt("DeathCount", 0) >= 50)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("need some help ?", "die 50 times");
                _globalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("DeathCount_3", 1);
                return;
            }

            if (PlayerPrefs.GetInt("DeathCount_4", 0) == 0 && PlayerPrefs.GetInt("DeathCount", 0) >= 100)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("the hundred", "die 100 times");
                _globalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("DeathCount_4", 1);
                return;
            }

            if (PlayerPrefs.GetInt("DeathCount_5", 0) == 0 && PlayerPrefs.GetInt("DeathCount", 0) >= 250)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("leave me alone", "die 250 times");
                _globalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("DeathCount_5", 1);
                return;
            }

            if (PlayerPrefs.GetInt("DeathCount_6", 0) == 0 && PlayerPrefs.GetInt("DeathCount", 0) >= 500)
            {
                _globalVariables.GetGameManager().CompletedLocalQuest("dark souls like", "die 500 times");
                _globalVariables.GetXpSystem().NewXpMessage(300, "local quest completed");
                PlayerPrefs.SetInt("DeathCount_6", 1);
            }
        }
    }
}
