using TMPro;
using UnityEngine;

// ReSharper disable once CheckNamespace

/// <summary>
/// XpSystemScript class
/// Gives XP to the player, shows it on the HUD and raises his capacities on each new level.
/// The rule: a new level every 500 XP (0 to 499 is level 1, 500 to 999 level 2, and so on), and
/// each new level gives 10 max health, 10 max shield and one more arrow to carry.
/// </summary>
public class XpSystemScript : MonoBehaviour
{
    private const int XpPerLevel = 500;
    private const int HealthPerLevel = 10;
    private const int ShieldPerLevel = 10;
    private const int ArrowsPerLevel = 1;

    // Seconds the new level text stays on screen.
    private const float NewLevelTime = 3f;

    private GlobalVariables _globalVariables;
    private float _newLevelTimer;

    #region Prefabs

    // HUD text put at the HUD's xpMessageLocation with the amount won, e.g. "+35 xp".
    [Header("Prefabs")] public GameObject xpMessagePrefab;

    #endregion

    #region GameBehaviour controllers functions

    private void Awake()
    {
        // Sits on the GlobalVariables object, which finds the player in its own Awake.
        _globalVariables = GetComponent<GlobalVariables>();
    }

    private void Start()
    {
        var playerSystem = _globalVariables.GetPlayerSystem();
        // Scenes without a player (menus) have no XP to show.
        if (playerSystem == null)
        {
            enabled = false;
            return;
        }

        // Max health and shield are saved with the game (GameManager.SaveInfo and the end of each
        // level) but PlayerSystem only reads max arrows back, so they are read back here. Without
        // a saved value the inspector values stay.
        playerSystem.maxHealth = PlayerPrefs.GetInt("maxHealth", playerSystem.maxHealth);
        playerSystem.maxShield = PlayerPrefs.GetInt("maxShield", playerSystem.maxShield);
        UpdateXpHud();
    }

    private void Update()
    {
        if (_newLevelTimer <= 0)
        {
            return;
        }

        _newLevelTimer -= Time.deltaTime;
        if (_newLevelTimer <= 0)
        {
            _globalVariables.GetHud().newLevelText.SetActive(false);
        }
    }

    #endregion

    #region XP Functions

    /// <summary>
    /// Adds xp to the player and shows the amount and the message. An xp of 0 only shows the
    /// message. CurrentXp and the raised capacities are saved with the rest of the game, as "XP",
    /// "maxHealth", "maxShield" and "maxArrows", at the next respawn point or level end.
    /// </summary>
    /// <param name="xp"> XP won </param>
    /// <param name="message"> What it was won for </param>
    public void NewXpMessage(int xp, string message)
    {
        var hud = _globalVariables.GetHud();
        // The message box drops messages that come within 2 s of the last one.
        hud.ShowNewMessage(message, new Color32(255, 215, 64, 255));

        if (xp <= 0)
        {
            return;
        }

        var playerSystem = _globalVariables.GetPlayerSystem();
        var oldLevel = 1 + playerSystem.CurrentXp / XpPerLevel;
        playerSystem.CurrentXp += xp;
        var newLevel = 1 + playerSystem.CurrentXp / XpPerLevel;

        var xpMessage = Instantiate(xpMessagePrefab, hud.xpMessageLocation);
        xpMessage.GetComponent<TextMeshProUGUI>().text = "+" + xp + " xp";
        Destroy(xpMessage, 2);

        if (newLevel > oldLevel)
        {
            // A big reward can pass several levels at once; each of them counts.
            var levels = newLevel - oldLevel;
            playerSystem.maxHealth += HealthPerLevel * levels;
            playerSystem.maxShield += ShieldPerLevel * levels;
            playerSystem.MaxArrows += ArrowsPerLevel * levels;

            // The bars get the new maximum at once; the max arrows text follows on the next frame.
            hud.healthbarSlider.maxValue = playerSystem.maxHealth;
            hud.shieldbarSlider.maxValue = playerSystem.maxShield;
            hud.healthbarText.text = playerSystem.WhatIsCurrentHealth() + "/" + playerSystem.maxHealth;
            hud.shieldbarText.text = playerSystem.WhatIsCurrentShield() + "/" + playerSystem.maxShield;

            hud.newLevelText.SetActive(true);
            _newLevelTimer = NewLevelTime;
        }

        UpdateXpHud();
    }

    /// <summary>
    /// Level, XP within the level and the slider, e.g. 1240 XP shows "level 3" and "240/500 xp".
    /// </summary>
    private void UpdateXpHud()
    {
        var xp = _globalVariables.GetPlayerSystem().CurrentXp;
        var hud = _globalVariables.GetHud();
        hud.xpLevelText.text = "level " + (1 + xp / XpPerLevel);
        hud.xpCurrentText.text = xp % XpPerLevel + "/" + XpPerLevel + " xp";
        hud.xpSlider.maxValue = XpPerLevel;
        hud.xpSlider.value = xp % XpPerLevel;
    }

    #endregion
}
