using TMPro;
using UnityEngine;

namespace UI_Elements.Stats
{
    /// <summary>
    /// Stats screens of the main menu. Each shows some of the counters the game keeps in
    /// PlayerPrefs; its buttons pick the screen.
    /// </summary>
    public class StatsScript : MonoBehaviour
    {
        [Header("Texts")]
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI statsText;

        /// <summary>
        /// Shows "general", "combat" or "items". An unknown screen changes nothing.
        /// </summary>
        public void ChangeScreen(string screen)
        {
            switch (screen)
            {
                case "general":
                    // TimePlayed is kept in seconds, e.g. 5400 shows "1h 30min".
                    var timePlayed = (int)PlayerPrefs.GetFloat("TimePlayed", 0);
                    titleText.text = "general";
                    statsText.text = "time played: " + timePlayed / 3600 + "h " + timePlayed % 3600 / 60 + "min\n" +
                                     "xp: " + PlayerPrefs.GetInt("XP", 0) + "\n" +
                                     "deaths: " + PlayerPrefs.GetInt("DeathCount", 0) + "\n" +
                                     "enemies killed: " + PlayerPrefs.GetInt("EnnemiesKilled", 0);
                    break;
                case "combat":
                    titleText.text = "combat";
                    statsText.text = "enemies killed: " + PlayerPrefs.GetInt("EnnemiesKilled", 0) + "\n" +
                                     "damage given: " + PlayerPrefs.GetInt("DamageGiven", 0) + "\n" +
                                     "damage taken: " + PlayerPrefs.GetInt("DamageTaken", 0) + "\n" +
                                     "deaths: " + PlayerPrefs.GetInt("DeathCount", 0);
                    break;
                case "items":
                    titleText.text = "items";
                    statsText.text = "heal points used: " + PlayerPrefs.GetInt("TotalHealUsed", 0) + "\n" +
                                     "health items used: " + PlayerPrefs.GetInt("HealItemUsed", 0) + "\n" +
                                     "shield items used: " + PlayerPrefs.GetInt("ShieldItemUsed", 0) + "\n" +
                                     "xp coins collected: " + PlayerPrefs.GetInt("XpCoinsCollected", 0) + "\n" +
                                     "stones taken: " + PlayerPrefs.GetInt("StonesTaken", 0);
                    break;
            }
        }
    }
}
