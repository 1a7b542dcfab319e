/*
 * Runs the launch screen. It applies saved display and audio settings, shows disclaimer and prompt
 * texts that match the connected controller, and waits for a start press. Update rewrites the
 * texts every frame and accepts input only once the main animator has finished and CanShowGUI is
 * set, which only StartShowGui's coroutine does. After a press, _hasClicked stops Update for good,
 * and OpenMenu plays the closing animations before loading either the first level or the start
 * menu.
 */
using System;
using System.Collections;
using DiscordPresence;
using Musics;
using TMPro;
using UI_Elements.Loading;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Scenes.Menu.Launch_Screen
{
    public class LaunchScreenScript : MonoBehaviour
    {
        public Animator animator;
        public GameObject startButton;
        /// <summary>
        /// Set only by ShowGUi, 3.8 s after StartShowGui is called. Until then, presses are ignored
        /// and the disclaimer animators keep running.
        /// </summary>
        internal bool CanShowGUI;
        public Animator gamepadImage;
        public GameObject disclaimerTitle;
        public GameObject disclaimerText;
        public TextMeshProUGUI pressText;

        private GlobalVariables _globalVariables;
        private bool _hasClicked;
        public AudioMixer musicMixer;
        public AudioMixer effectMixer;
        private TextMeshProUGUI _titleText;
        private TextMeshProUGUI _disclaimerText;
        private Animator _animatorText;
        private Animator _animatorTitle;
        private Animator _animatorPress;

        private static readonly int Open = Animator.StringToHash("Open");
        private static readonly int Start1 = Animator.StringToHash("Start");

        /// <summary>
        /// Defaults used when no preference is saved: fullscreen on and quality index 2. The
        /// constant named QualitySettings hides Unity's class of that name, which is why
        /// LoadPlayerPreferences spells out UnityEngine.QualitySettings.
        /// </summary>
        private const int FullScreen = 1;
        private const int QualitySettings = 2;

        private void Start()
        {
            _animatorPress = pressText.GetComponent<Animator>();
            _animatorText = disclaimerText.GetComponent<Animator>();
            _animatorTitle = disclaimerTitle.GetComponent<Animator>();
            _titleText = disclaimerTitle.GetComponent<TextMeshProUGUI>();
            _disclaimerText = disclaimerText.GetComponent<TextMeshProUGUI>();
            _globalVariables = FindObjectOfType<GlobalVariables>();
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            startButton.SetActive(false);
            var epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Whole seconds since the Unix epoch, passed as the presence start time.
            var startTimestamp = (int)(DateTime.UtcNow - epochStart).TotalSeconds;
            PresenceManager.UpdatePresence("Trying to escape the Tower", null, startTimestamp);
            LoadPlayerPreferences();
        }

        private void LoadPlayerPreferences()
        {
            Screen.fullScreen = PlayerPrefs.GetInt("fullscreen", FullScreen) == 1;
            UnityEngine.QualitySettings.SetQualityLevel(PlayerPrefs.GetInt("quality", QualitySettings));
            // Saved volumes are linear, with 1 as the default. Twenty times log10 turns them into
            // decibels for the mixers, so 1 gives 0 dB and 0.5 gives about -6 dB.
            musicMixer.SetFloat("volume", Mathf.Log10(PlayerPrefs.GetFloat("musicVolume", 1)) * 20);
            effectMixer.SetFloat("volume", Mathf.Log10(PlayerPrefs.GetFloat("effectVolume", 1)) * 20);
        }

        private void Update()
        {
            // After a start press, Update does nothing more, so OpenMenu cannot be started twice.
            if (_hasClicked) return;
            switch (_globalVariables.GetCurrentController())
            {
                case "Xbox":
                    _titleText.text = "gamepad connected";
                    _disclaimerText.text = "using a gamepad will be better than using your keyboard";
                    pressText.text = "press <sprite index=128>to start";
                    break;
                case "PS":
                    _titleText.text = "gamepad connected";
                    _disclaimerText.text = "using a gamepad will be better than using your keyboard";
                    pressText.text = "press <sprite index=110>to start";
                    break;
                // Any controller string other than Xbox or PS lands here. Only this branch
                // activates the disclaimer objects.
                default:
                    disclaimerTitle.SetActive(true);
                    disclaimerText.SetActive(true);
                    _titleText.text = "gamepad required";
                    _disclaimerText.text = "using a gamepad is better than this keyboard.\ntrust us.";
                    pressText.text = "press <sprite index=34>to start";
                    break;
            }
            // Once the disclaimer text animation has played past its end, both disclaimer
            // animators are disabled to hold their last pose. OpenMenu re-enables them so their
            // Open triggers can play.
            if (CanShowGUI)
                if (_animatorText.GetCurrentAnimatorStateInfo(0).normalizedTime > 1) //Checks if the animation is finished
                {
                    _animatorText.enabled = false;
                    _animatorTitle.enabled = false;
                }
            // The start button appears once the main animator has played through, but input also
            // waits for CanShowGUI.
            if (!(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1)) return;
            startButton.SetActive(true);
            if (!CanShowGUI) return;
            // Return always counts. JoystickButton2 counts only with an Xbox controller, and
            // JoystickButton0 only with a PS one.
            if
            (
                Input.GetKeyDown(KeyCode.Return)
                || (_globalVariables.GetCurrentController() == "Xbox" && Input.GetKeyDown(KeyCode.JoystickButton2))
                || (_globalVariables.GetCurrentController() == "PS" && Input.GetKeyDown(KeyCode.JoystickButton0))
            )
            {
                StartCoroutine(OpenMenu());
            }
        }

        private IEnumerator OpenMenu()
        {
            _hasClicked = true;
            _animatorText.enabled = true;
            _animatorTitle.enabled = true;
            gamepadImage.SetTrigger(Open);
            _animatorText.SetTrigger(Open);
            _animatorTitle.SetTrigger(Open);
            _animatorPress.SetTrigger(Open);
            animator.SetTrigger(Open);
            yield return new WaitForSeconds(2f);
            // hasGame 0, or no key at all, means no saved game exists, so the player is sent to
            // the first level instead of the start menu. A finished game also leaves hasGame 0 but
            // keeps its progress, which the start menu's new game clears.
            if(PlayerPrefs.GetInt("hasGame", 0) ==0 && PlayerPrefs.GetInt("hasFinishedGame", 0) == 0) _globalVariables.GetGameManager().GetComponent<LevelLoader>().LoadLevel("0 - Beginning");
            else SceneManager.LoadSceneAsync("Start Menu");
            yield return null;
        }

        public void StartShowGui()
        {
            StartCoroutine(ShowGUi());
        }

        private IEnumerator ShowGUi()
        {
            yield return new WaitForSeconds(2f);
            // After the first 2 s wait, the five elements get their Start triggers together.
            startButton.GetComponent<Animator>().SetTrigger(Start1);
            gamepadImage.GetComponent<Animator>().SetTrigger(Start1);
            disclaimerTitle.GetComponent<Animator>().SetTrigger(Start1);
            disclaimerText.GetComponent<Animator>().SetTrigger(Start1);
            pressText.GetComponent<Animator>().SetTrigger(Start1);
            yield return new WaitForSeconds(1.8f);
            CanShowGUI = true;
        }
    }
}
