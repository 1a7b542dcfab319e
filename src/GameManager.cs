/*
 * Sets up the game session and owns game-wide actions. Start applies the saved quality and vsync
 * settings and opens a 1.5 s window in which the player counts as not alive. Update keeps a UI
 * element selected and plays a click sound on every change of selection. Other methods spawn
 * dialog and damage text, end the game once, write the player's stats to PlayerPrefs and place
 * quest panels on the HUD. Every player lookup goes through GlobalVariables, which caches its
 * references in Awake, so they are ready by the time Start runs here.
 */
using System.Collections;
using Cinemachine;
using Rewired.Data;
using Sprites._Main_character.Scripts;
using TMPro;
using UI_Elements.HUD;
using UI_Elements.Quests;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// GameManager class
/// Handle the game and assign stats to the game.
/// </summary>
// ReSharper disable once CheckNamespace
public class GameManager : MonoBehaviour
{
    //To Work with the Animator on a faster way, we convert the name parameters as integers.
    private static readonly int IsDead = Animator.StringToHash("IsDead");
    /// <summary>
    /// Hashed trigger name that SaveInfo fires on the HUD's savingText animator to show the saving
    /// feedback.
    /// </summary>
    private static readonly int Save1 = Animator.StringToHash("Save");
    /// <summary>
    /// Set only in Start, so EndGame, InvicibilityPeriod, SaveInfo and the quest methods need Start
    /// to have run first.
    /// </summary>
    private GlobalVariables _globalVariables;

    #region Quests

    [Header("Quests")] public GameObject defaultQuest;
    internal bool IsMainQuestEnabled;

    #endregion

    #region Game Save and Load

    /// <summary>
    /// Guard read and set by EndGame so the game-over sequence runs only once per session.
    /// </summary>
    [Header("Game Save and Load")] internal bool GameAsEnded;

    public GameObject gameOverPanel;

    #endregion

    #region Prefabs

    // Prefab objects; gameobjects to instantiate.
    [Header("Prefabs")] public GameObject damageTextPrefab;

    public GameObject dialogTextPrefab;
    public GameObject indicatorArrow;

    #endregion

    #region UI Sounds

    [Header("UI Sounds")] public AudioSource uiClickPlayer;

    /// <summary>
    /// Last UI element seen as selected. Update restores it when the selection is cleared and
    /// compares against it to detect a new selection.
    /// </summary>
    private GameObject _lastSelect;

    #endregion

    #region Starts Functions

    //Called on the initialization of the game.
    private void Start()
    {
        // A GlobalVariables instance must be in the scene, because nearly every other method here
        // dereferences this field.
        _globalVariables = FindObjectOfType<GlobalVariables>();

        // The input data store is loaded only when one exists in the scene, so scenes without it
        // still start.
        if (FindObjectOfType<UserDataStore>() != null)
        {
            FindObjectOfType<UserDataStore>().Load();
        }

        // Missing keys fall back to quality level 2 and one vsync count. For example, on a first
        // launch the game uses level 2 with vsync on.
        QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("quality", 2));
        // Unity's async upload settings, with a 4 ms time slice per frame and a 16 MB ring buffer
        // that is kept between uploads.
        QualitySettings.asyncUploadTimeSlice = 4;
        QualitySettings.asyncUploadBufferSize = 16;
        QualitySettings.asyncUploadPersistentBuffer = true;
        QualitySettings.vSyncCount = PlayerPrefs.GetInt("vsync", 1);
        // Starting the coroutine here makes the window begin when the scene starts.
        StartCoroutine(InvicibilityPeriod());
    }

    #endregion

    #region Player inputs and Audios

    private void Update()
    {
        // When the selection is cleared, the last element is re-selected so keyboard and gamepad
        // navigation keep a target.
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(_lastSelect);
        }
        else if (_lastSelect != EventSystem.current.currentSelectedGameObject)
        {
            //Play the UI click sound we had setup
            uiClickPlayer.Play();
            // Remembering the new selection makes the click play once per change rather than every
            // frame.
            _lastSelect = EventSystem.current.currentSelectedGameObject;
        }
    }

    #endregion

    #region Text dialogs

    //Generate new text with dialog prefab
    public void ShowNewDialog(Transform objectPos, string textToShow, Color32 colorToShow, int fontSize = 8)
    {
        var pos = objectPos.position;
        // The bubble ends up 2.5 units above the object, 1.5 here plus 1 at instantiation. For
        // example, an object at y = 3 gets its bubble at y = 5.5.
        var textPos = new Vector3(pos.x, pos.y + 1.5f, pos.z);
        //Instantiate and rename dialog bubble which is a Text gameObject
        var dialog = Instantiate(dialogTextPrefab, new Vector3(textPos.x, textPos.y + 1f, textPos.z),
            Quaternion.identity);
        // The dialog prefab must carry a TextMeshPro component on its root.
        dialog.GetComponent<TextMeshPro>().SetText(textToShow);
        dialog.GetComponent<TextMeshPro>().fontSize = fontSize;
        dialog.GetComponent<TextMeshPro>().color = colorToShow;
    }

    //Generate new floating text with damage prefab
    // Every caller that passes the last flag passes false; nothing reads it.
    public void ShowNewTextDamage(Transform objectPos, string textToShow, Color32 colorToShow, int fontSize,
        bool isCritical = false)
    {
        // The text spawns on the object; its DamagePopup lifts it 0.8 units, lets it rise and
        // destroys it after 2 s.
        var damageText = Instantiate(damageTextPrefab, objectPos.position, Quaternion.identity);
        damageText.GetComponent<TextMeshPro>().SetText(textToShow);
        damageText.GetComponent<TextMeshPro>().fontSize = fontSize;
        damageText.GetComponent<TextMeshPro>().color = colorToShow;
    }

    public void EndGame()
    {
        if (GameAsEnded)
        {
            return;
        }

        GameAsEnded = true;
        gameOverPanel.SetActive(true);
        // The first Button under the panel gets focus so a gamepad can act on it. The panel must
        // contain at least one Button.
        EventSystem.current.SetSelectedGameObject(gameOverPanel.GetComponentInChildren<Button>().gameObject);
        _globalVariables.GetPlayerSystem().GetComponent<Animator>().SetBool(IsDead, true);
        _globalVariables.GetPlayerMovement().isPlayerAlive = false;
        // Slows the game to 30% speed while the death plays. Nothing in this class sets it back.
        Time.timeScale = 0.3f;
        // Stops every AudioSource in the scene, uiClickPlayer included.
        foreach (var audio in FindObjectsOfType<AudioSource>())
        {
            audio.Stop();
        }
    }

    private IEnumerator InvicibilityPeriod()
    {
        // Without a game over panel the coroutine exits at once and never touches isPlayerAlive.
        if (gameOverPanel == null)
        {
            yield break;
        }

        var timer = 1.5f;

        while (timer > 0)
        {
            timer -= Time.deltaTime;
            // Written every frame, so anything else that sets the flag to true during the 1.5 s of
            // scaled time is overridden.
            _globalVariables.GetPlayerMovement().isPlayerAlive = false;
            yield return null;
        }

        _globalVariables.GetPlayerMovement().isPlayerAlive = true;
    }

    #endregion

    #region Game Save and Load

    public void SaveInfo(float x, float y, string level)
    {
        PlayerPrefs.SetFloat("PlayerX", x);
        PlayerPrefs.SetFloat("PlayerY", y);
        // Z is always saved as 0 because the game is 2D.
        PlayerPrefs.SetFloat("PlayerZ", 0f);
        PlayerPrefs.SetString("CurrentFloor", level);
        // A flag that marks a saved game as present.
        PlayerPrefs.SetInt("hasGame", 1);
        PlayerPrefs.SetInt("arrows", _globalVariables.GetPlayerSystem().ArrowsLeft);
        // Saved health never drops below 50. A current health of 30 saves 50, while 80 saves 80.
        PlayerPrefs.SetInt("PlayerHealth",
            _globalVariables.GetPlayerSystem().WhatIsCurrentHealth() < 50
                ? 50
                : _globalVariables.GetPlayerSystem().WhatIsCurrentHealth());
        PlayerPrefs.SetInt("PlayerShield", _globalVariables.GetPlayerSystem().WhatIsCurrentShield());
        PlayerPrefs.SetInt("XP", _globalVariables.GetPlayerSystem().CurrentXp);
        PlayerPrefs.SetInt("maxArrows", _globalVariables.GetPlayerSystem().MaxArrows);
        PlayerPrefs.SetInt("maxHealth", _globalVariables.GetPlayerSystem().maxHealth);
        PlayerPrefs.SetInt("maxShield", _globalVariables.GetPlayerSystem().maxShield);
        PlayerPrefs.SetInt("cacDamage", _globalVariables.GetPlayerSystem().currentWeaponDamage);
        PlayerPrefs.SetInt("bowDamage", _globalVariables.GetPlayerSystem().ArrowDamage);
        _globalVariables.GetHud().savingText.SetTrigger(Save1);
    }

    #endregion

    #region Quests

    public GameObject NewQuest(string title, string message, int objective)
    {
        // The quest panel is created as a child of the HUD's quest start position so it appears in
        // the quest area.
        var newQuest = Instantiate(defaultQuest, _globalVariables.GetHud().questStartPosition);
        // Returns the panel so the caller can keep and update the quest it started.
        newQuest.GetComponent<QuestScript>().StartQuest(title, message, objective, 0);
        return newQuest;
    }

    public void CompletedLocalQuest(string title, string message)
    {
        var newQuest = Instantiate(defaultQuest, _globalVariables.GetHud().questStartPosition);
        // Same panel as NewQuest but with a zero objective, used to announce a completed local
        // quest; the object is not returned.
        newQuest.GetComponent<QuestScript>().StartQuest(title, message, 0, 0);
    }

    #endregion
}
