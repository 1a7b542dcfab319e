/*
 * Acts as the shared lookup point that other scripts use to reach the player, HUD, pause screen,
 * GameManager and the Rewired player. Awake finds these once and caches the player's components.
 * If the scene has no PlayerSystem, every player-side field stays null. The class also turns
 * Rewired action bindings into TextMeshPro sprite tags that tip texts embed, pauses the game when
 * the window loses focus, shakes the Cinemachine camera and saves control mappings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Rewired;
using Rewired.Data;
using Sprites._Main_character.Controller_scripts.Scripts.Player;
using Sprites._Main_character.Scripts;
using UI_Elements.HUD;
using UI_Elements.Pause;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

//This class helps every script of the player to manage the player VARIABLES like his player events

// ReSharper disable once CheckNamespace

/// <summary>
/// GlobalVariables class
/// This class is tasked with Initialisation of player data and manage the top level tips of the Game.
/// </summary>
public class GlobalVariables : MonoBehaviour
{
    /// <summary>
    /// Rewired player 0, the only player this class reads input bindings from.
    /// </summary>
    private Player _player;
    private GameObject _playerGameObject;
    private PlayerSystem _playerSystem;
    private PlayerMovement _playerMovement;
    private Animator _playerAnimator;
    private PlayerScript _playerScript;

    private Rigidbody2D _playerRigidbody;

    private StoneSystem _stoneSystem;
    private XpSystemScript _xpSystemScript;
    private GameManager _gameManager;
    private PauseScript _pauseScript;
    private HudScript _hud;

    /// <summary>
    /// The UI selection saved when the window loses focus, restored when focus returns.
    /// </summary>
    private GameObject _lastSelectedGameObject;

    /// <summary>
    /// Maps binding names to sprite indices in a TextMeshPro sprite asset. Keyboard names are used
    /// as they are, while gamepad element names carry a "PS " or "Xbox " prefix added by
    /// GetGlyphText. Several names share one index, such as a stick's X axis, Y axis and button.
    /// </summary>
    private readonly IDictionary<string, int> _glyphToId = new Dictionary<string, int>
    {
        { "A", 13 },
        { "B", 20 },
        { "C", 25 },
        { "D", 29 },
        { "E", 31 },
        { "F", 37 },
        { "G", 50 },
        { "H", 51 },
        { "I", 53 },
        { "J", 55 },
        { "K", 56 },
        { "L", 57 },
        { "M", 58 },
        { "N", 66 },
        { "O", 68 },
        { "P", 69 },
        { "Q", 75 },
        { "R", 78 },
        { "S", 79 },
        { "T", 85 },
        { "U", 88 },
        { "V", 89 },
        { "W", 90 },
        { "X", 92 },
        { "Y", 93 },
        { "Z", 94 },
        { "0", 0 },
        { "1", 1 },
        { "2", 2 },
        { "3", 3 },
        { "4", 4 },
        { "5", 5 },
        { "6", 6 },
        { "7", 7 },
        { "8", 8 },
        { "9", 9 },
        { "Keypad 0", 0 },
        { "Keypad 1", 1 },
        { "Keypad 2", 2 },
        { "Keypad 3", 3 },
        { "Keypad 4", 4 },
        { "Keypad 5", 5 },
        { "Keypad 6", 6 },
        { "Keypad 7", 7 },
        { "Keypad 8", 8 },
        { "Keypad 9", 9 },
        { "Keypad /", 83 },
        { "Keypad *", 19 },
        { "Keypad -", 61 },
        { "Keypad +", 73 },
        { "Keypad =", 35 },
        { "Backspace", 22 },
        { "Space", 84 },
        { "Tab", 86 },
        { "Clear", 30 },
        { "Return", 33 },
        { "ESC", 36 },
        { "\"", 77 },
        { "*", 19 },
        { "+", 72 },
        { "-", 61 },
        { "~", 87 },
        { ";", 80 },
        { "<", 59 },
        { ">", 60 },
        { "?", 76 },
        { "[", 23 },
        { "]", 24 },
        { @"\", 83 },
        { "Delete", 30 },
        { "Up Arrow", 18 },
        { "Down Arrow", 15 },
        { "Right Arrow", 17 },
        { "Left Arrow", 16 },
        { "Insert", 54 },
        { "Home", 52 },
        { "End", 32 },
        { "Page Up", 71 },
        { "Page Down", 70 },
        { "F1", 38 },
        { "F2", 39 },
        { "F3", 40 },
        { "F4", 41 },
        { "F5", 42 },
        { "F6", 43 },
        { "F7", 44 },
        { "F8", 45 },
        { "F9", 46 },
        { "F10", 47 },
        { "F11", 48 },
        { "F12", 49 },
        { "Numlock", 67 },
        { "Caps Lock", 26 },
        { "Scroll Lock", 67 },
        { "Right Shift", 82 },
        { "Left Shift", 81 },
        { "Right Control", 28 },
        { "Left Control", 28 },
        { "Right Alt", 14 },
        { "Left Alt", 14 },
        { "Right Command", 27 },
        { "Left Command", 27 },
        { "Right Windows", 90 },
        { "Left Windows", 90 },
        { "Print", 74 },
        { "PS Left Stick X", 104 },
        { "PS Left Stick Y", 104 },
        { "PS Right Stick X", 108 },
        { "PS Right Stick Y", 108 },
        { "PS Action Bottom Row 1", 96 },
        { "PS Action Bottom Row 2", 95 },
        { "PS Action Top Row 1", 110 },
        { "PS Action Top Row 2", 112 },
        { "PS Left Shoulder 1", 102 },
        { "PS Left Shoulder 2", 103 },
        { "PS Right Shoulder 1", 106 },
        { "PS Right Shoulder 2", 107 },
        { "PS Center 1", 109 },
        { "PS Center 2", 105 },
        { "PS Center 3", 111 },
        { "PS Left Stick Button", 104 },
        { "PS Right Stick Button", 108 },
        { "PS D-Pad Up", 101 },
        { "PS D-Pad Right", 100 },
        { "PS D-Pad Down", 98 },
        { "PS D-Pad Left", 99 },
        { "Xbox Left Stick X", 121 },
        { "Xbox Left Stick Y", 121 },
        { "Xbox Right Stick X", 125 },
        { "Xbox Right Stick Y", 125 },
        { "Xbox Action Bottom Row 1", 113 },
        { "Xbox Action Bottom Row 2", 114 },
        { "Xbox Action Top Row 1", 128 },
        { "Xbox Action Top Row 2", 129 },
        { "Xbox Left Shoulder 1", 120 },
        { "Xbox Left Shoulder 2", 122 },
        { "Xbox Right Shoulder 1", 124 },
        { "Xbox Right Shoulder 2", 126 },
        { "Xbox Center 1", 127 },
        { "Xbox Center 2", 123 },
        { "Xbox Left Stick Button", 121 },
        { "Xbox Right Stick Button", 125 },
        { "Xbox D-Pad Up", 119 },
        { "Xbox D-Pad Right", 118 },
        { "Xbox D-Pad Down", 116 },
        { "Xbox D-Pad Left", 117 },
    };

    #region Prefabs

    //Array of Tips sprites
    public Sprite[] tipSprites;

    #endregion

    #region GameBehaviour controllers functions

    //Initialize all crucial variables to GlobalVariables at Awake
    private void Awake()
    {
        // These lookups always run, so the HUD, pause screen and GameManager are available even in
        // scenes without a player.
        _hud = FindObjectOfType<HudScript>();
        _player = ReInput.players.GetPlayer(0);
        _playerSystem = FindObjectOfType<PlayerSystem>();
        _gameManager = FindObjectOfType<GameManager>();
        _pauseScript = FindObjectOfType<PauseScript>();
        // Without a PlayerSystem the method stops here, leaving the player components,
        // _xpSystemScript and _stoneSystem null for every getter.
        if (_playerSystem == null)
        {
            return;
        }

        _playerMovement = _playerSystem.GetComponent<PlayerMovement>();
        _playerGameObject = _playerSystem.gameObject;
        _playerAnimator = _playerSystem.GetComponent<Animator>();
        _playerRigidbody = _playerSystem.GetComponent<Rigidbody2D>();
        _playerScript = _playerSystem.GetComponent<PlayerScript>();
        // XpSystemScript is read from this GameObject, not from the player.
        _xpSystemScript = GetComponent<XpSystemScript>();
        _stoneSystem = FindObjectOfType<StoneSystem>();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            // Returning focus restores the element that was selected when focus was lost.
            EventSystem.current.SetSelectedGameObject(_lastSelectedGameObject);
        }
        else
        {
            // Auto-pause happens only in built players, only when a pause screen exists, and only
            // when the game is not already paused.
            if (!Application.isEditor && _pauseScript != null && !_pauseScript.IsGameInPause())
            {
                _pauseScript.Pause();
            }

            // Saved after the optional pause, so the stored element is whatever is selected once
            // Pause has run.
            _lastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
        }
    }

    #endregion

    #region Get Functions

    //Get rewired.Player Player
    public Player GetPlayer()
    {
        return _player;
    }

    //Get Player System ; Player System is a component containing all the player's variables
    public PlayerSystem GetPlayerSystem()
    {
        return _playerSystem;
    }

    //Get Player PlayerScript which manages the Player Controls
    public PlayerScript GetPlayerScript()
    {
        return _playerScript;
    }

    //Get Player Movement which manage the Player Controls
    public PlayerMovement GetPlayerMovement()
    {
        return _playerMovement;
    }

    //Get Player GameObject
    public GameObject GetPlayerGameObject()
    {
        return _playerGameObject;
    }

    //Get Player Animator
    public Animator GetPlayerAnimator()
    {
        return _playerAnimator;
    }

    //Get Player RigidBody
    public Rigidbody2D GetPlayerRigidbody()
    {
        return _playerRigidbody;
    }

    //Get Game Manager
    public GameManager GetGameManager()
    {
        return _gameManager;
    }

    //Get StoneSystem
    public StoneSystem GetStoneSystem()
    {
        return _stoneSystem;
    }

    //Get XpSystem
    public XpSystemScript GetXpSystem()
    {
        return _xpSystemScript;
    }

    //Get the game user interface
    public GameObject GetGui()
    {
        // Requires a HudScript in the scene, because the HUD's GameObject is read without a null
        // check.
        return _hud.gameObject;
    }

    public HudScript GetHud()
    {
        return _hud;
    }

    public PauseScript GetPauseScreen()
    {
        return _pauseScript;
    }

    //Get Current Controller 
    public string GetCurrentController()
    {
        // Picks the controller family from joystick name lengths, with 19 meaning PS and 33
        // meaning Xbox.
        var isPs = 0;
        var isXbox = 0;

        foreach (var controller in Input.GetJoystickNames())
        {
            // Each match clears the other flag, so the last matching joystick wins. For example,
            // names of length 19 then 33 give "Xbox", and names of any other length change
            // nothing.
            if (controller.Length == 19)
            {
                isPs = 1;
                isXbox = 0;
            }
            else if (controller.Length == 33)
            {
                isPs = 0;
                isXbox = 1;
            }
        }

        // If no joystick name has a recognised length, "keyboard" is returned.
        return isXbox == 1 ? "Xbox" : isPs == 1 ? "PS" : "keyboard";
    }

    /// <summary>
    /// Returns the same dictionary instance, so any change a caller makes affects every later glyph
    /// lookup.
    /// </summary>
    public IDictionary<string, int> GetGlyphs() => _glyphToId;

    /// <summary>
    /// Gets the action's id from its name, takes the first element bound to it for player 0 and
    /// prefixes that element's name with the controller family. The resulting name is looked up in
    /// the table. For example, a Jump action bound to the keyboard Space key gives "&lt;sprite
    /// index=84&gt;".
    /// </summary>
    public string GetGlyphText(string actionName)
    {
        string glyphString;
        try
        {
            var actionText = GetCurrentController();
            actionText = actionText switch
            {
                "PS" => "PS " + _player.controllers.maps
                    .GetFirstElementMapWithAction(ReInput.mapping.GetAction(actionName).id, true)
                    .elementIdentifierName,
                "Xbox" => "Xbox " + _player.controllers.maps
                    .GetFirstElementMapWithAction(ReInput.mapping.GetAction(actionName).id, true)
                    .elementIdentifierName,
                "keyboard" => _player.controllers.maps
                    .GetFirstElementMapWithAction(ReInput.mapping.GetAction(actionName).id, true)
                    .elementIdentifierName,
                _ => actionText
            };
            glyphString = "<sprite index=" + _glyphToId[actionText] + ">";
        }
        catch (Exception)
        {
            // Any failure falls back to sprite 76, the same index the table gives "?". Failures
            // include an unknown action name, no bound element, or a name missing from the table.
            glyphString = "<sprite index=76>";
        }

        return glyphString;
    }

    /// <summary>
    /// Shows a text box recapping the command the player has unlocked
    /// </summary>
    /// <param name="tip"></param>
    public void ShowTip_EditorOnly(string tip)
    {
        // Each case passes a title, a message and a fixed tipSprites slot to the HUD. tipSprites
        // needs at least 21 entries for "move", and an unknown tip key does nothing.
        switch (tip)
        {
            case "water":
                _hud.ShowTipMessage(
                    "water",
                    "staying too long underwater inflicts damage",
                    tipSprites[0]
                );
                break;
            case "mine":
                _hud.ShowTipMessage(
                    "mines",
                    "mines can be defused with arrows",
                    tipSprites[1]
                );
                break;
            case "stuck_jungle":
                _hud.ShowTipMessage(
                    "stuck ?",
                    "don't forget you can reset a level",
                    tipSprites[2]
                );
                break;
            case "view_reminder":
                // Shares sprite slot 12 with the "view" tip.
                _hud.ShowTipMessage(
                    "just in case",
                    "remember you can use " + GetGlyphText("View") + "to get a better view",
                    tipSprites[12]
                );
                break;
            case "jump":
                _hud.ShowTipMessage(
                    "need to jump ?",
                    "jump with " + GetGlyphText("Jump"),
                    tipSprites[3]
                );
                break;
            case "doors":
                _hud.ShowTipMessage(
                    "pro tip",
                    "many doors require an action to open them",
                    tipSprites[4]
                );
                break;
            case "punch":
                _hud.ShowTipMessage(
                    "kill 'em all !",
                    "attack with " + GetGlyphText("Attack"),
                    tipSprites[5]
                );
                break;
            case "interact":
                _hud.ShowTipMessage(
                    "levers",
                    "press " + GetGlyphText("Attack") + "to interact",
                    tipSprites[6]
                );
                break;
            case "double jump":
                _hud.ShowTipMessage(
                    "jump once, jump twice",
                    "you can also double jump",
                    tipSprites[7]
                );
                break;
            case "respawn points":
                _hud.ShowTipMessage(
                    "respawn points",
                    "they save your progress when you stand on them",
                    tipSprites[8]
                );
                break;
            case "dash":
                _hud.ShowTipMessage(
                    "dash",
                    "you can dash with " + GetGlyphText("Dash"),
                    tipSprites[9]
                );
                break;
            case "xp":
                _hud.ShowTipMessage(
                    "xp bubbles",
                    "collect experience to increase your capacities",
                    tipSprites[10]
                );
                break;
            case "bow":
                _hud.ShowTipMessage(
                    "bow",
                    "hold " + GetGlyphText("Bow") + "to use your bow",
                    tipSprites[11]
                );
                break;
            case "view":
                _hud.ShowTipMessage(
                    "want to see more ?",
                    "hold " + GetGlyphText("View") + "can help you see more things",
                    tipSprites[12]
                );
                break;
            case "box":
                _hud.ShowTipMessage(
                    "boxes",
                    "to move a box, hold " + GetGlyphText("Attack"),
                    tipSprites[13]
                );
                break;
            case "reset":
                _hud.ShowTipMessage(
                    "stuck ?",
                    "you can reset the level from Pause Menu",
                    tipSprites[14]
                );
                break;
            case "stones":
                _hud.ShowTipMessage(
                    "stones",
                    "stones give temporary effects. use them wisely !",
                    tipSprites[15]
                );
                break;
            case "explosives boxes":
                _hud.ShowTipMessage(
                    "explosive boxes",
                    "some boxes needs an object to explode",
                    tipSprites[16]
                );
                break;
            case "shield":
                _hud.ShowTipMessage(
                    "not enough life ?",
                    "shield won't protect you from lava/spikes",
                    tipSprites[17]
                );
                break;
            case "pressure plates":
                _hud.ShowTipMessage(
                    "another pro tip",
                    "you can use arrows on pressure plates",
                    tipSprites[18]
                );
                break;
            case "barriers":
                _hud.ShowTipMessage(
                    "barriers",
                    "barriers removes stones effects",
                    tipSprites[19]
                );
                break;
            case "move":
                _hud.ShowTipMessage
                (
                    "explore the place",
                    "move around to explore",
                    tipSprites[20]
                );
                break;
        }
    }

    #endregion

    #region Game Functions

    /// <summary>
    /// This functions shakes the player's camera using the Cinemachine noise component
    /// </summary>
    /// <param name="duration"> Duration of the shake </param>
    public void CameraShake(float duration)
    {
        // Each call starts an independent coroutine. When shakes overlap, the one that ends first
        // zeroes the amplitude, but a longer one still running sets it back to 2.5 on its next
        // frame.
        StartCoroutine(ShakeCoroutine(duration));
    }

    private IEnumerator ShakeCoroutine(float duration)
    {
        // Requires a PlayerSystem with a virtual camera assigned.
        var virtualCameraNoise =
            GetPlayerSystem().virtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();

        // Skips the shake when the camera has no Perlin noise stage or the player's health is at
        // or below zero.
        if (virtualCameraNoise == null || GetPlayerSystem().WhatIsCurrentHealth() <= 0)
        {
            yield break;
        }

        var timer = duration;

        while (timer > 0)
        {
            // The gains are written every frame, so other code cannot lower them while the shake
            // lasts.
            virtualCameraNoise.m_AmplitudeGain = 2.5f;
            virtualCameraNoise.m_FrequencyGain = 1f;
            timer -= Time.deltaTime;
            yield return null;
        }

        // Only the amplitude is reset, so the frequency stays at 1 after a shake ends.
        virtualCameraNoise.m_AmplitudeGain = 0f;
    }

    /// <summary>
    /// Save Joystick Buttons preferences
    /// </summary>
    public void SaveControls()
    {
        // Writes the current Rewired mappings through the UserDataStorePlayerPrefs component,
        // which must sit on this same GameObject.
        GetComponent<UserDataStorePlayerPrefs>().Save();
    }

    #endregion
}
