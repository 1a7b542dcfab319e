/*
 * Runs the options menu's audio, graphics and controls panels, keeping each setting in
 * PlayerPrefs. Awake and the "graphics" panel load the saved fullscreen, vsync, resolution index
 * and quality into the UI and apply the quality, which reapplies vsync. Volume, fullscreen, vsync
 * and quality changes are saved and applied at once. The resolution arrows only move an index and
 * its label, and ApplyChanges sets the screen resolution and saves the index. The remap panel
 * opens Rewired's ControlMapper view and saves its user data on close.
 */
using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI_Elements.Options
{
    public class NewOptionsScript : MonoBehaviour
    {
        private GlobalVariables _globalVariables;

        public GameObject mainPanel;

        /// <summary>
        /// IsControlRemapScreenOpen is set true by ShowRemapMenu and false by HideRemapMenu.
        /// </summary>
        [Space(10)]
        [Header("Controls")]
        internal bool IsControlRemapScreenOpen;

        public Rewired.Extras.ControlMapper.Scripts.ControlMapper controlMapper;
        public GameObject remapPanel;
        public GameObject remapMainButton;
        public GameObject controlsMainButton;
        public GameObject controlsPanel;
        public TextMeshProUGUI jumpText;
        public TextMeshProUGUI bowText;
        public TextMeshProUGUI attackText;
        public TextMeshProUGUI pauseText;
        public TextMeshProUGUI dashText;
        public TextMeshProUGUI viewText;

        [Header("Graphics")]
        [Space(10)]
        public GameObject graphicsMainButton;
        public GameObject graphicsPanel;
        public Sprite defaultQualitySprite;
        public Sprite setQualitySprite;
        public GameObject poorButton;
        public GameObject niceButton;
        public GameObject wonderfulButton;
        public GameObject fullScreenToggle;
        public GameObject vsyncToggle;
        public TextMeshProUGUI resolutionText;
        /// <summary>
        /// Reloaded from Screen.resolutions by Awake and by the "graphics" panel.
        /// </summary>
        private Resolution[] _resolutions;
        /// <summary>
        /// The index of the resolution shown in the label. It can differ from the screen's
        /// resolution until ApplyChanges runs.
        /// </summary>
        private int _currentResolutionIndex;

        [Header("Audio")]
        [Space(10)]
        public GameObject audioMainButton;
        public GameObject audioPanel;
        public AudioMixer musicMixer;
        public AudioMixer effectsMixer;
        public Slider musicsSlider;
        public TextMeshProUGUI musicSliderValue;
        public Slider effectsSlider;
        public TextMeshProUGUI effectsSliderValue;

        private void Awake()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
            // PlayerPrefs.GetInt returns 0 for a missing key, so fullscreen starts unchecked until
            // it is first saved; vsync starts checked, as GameManager applies it.
            fullScreenToggle.GetComponent<Toggle>().isOn = PlayerPrefs.GetInt("fullscreen") == 1;
            vsyncToggle.GetComponent<Toggle>().isOn = PlayerPrefs.GetInt("vsync", 1) == 1;
            _resolutions = Screen.resolutions;
            // A stored index past the end of a shorter Screen.resolutions than when it was saved
            // falls back to the first resolution.
            _currentResolutionIndex = PlayerPrefs.GetInt("resolution", 0);
            if (_currentResolutionIndex >= _resolutions.Length) _currentResolutionIndex = 0;
            SetResolutionText(_resolutions[_currentResolutionIndex]);
            // Quality defaults to 2 when none is saved. SetQuality then saves it, so the key
            // exists after the first Awake.
            SetQuality(PlayerPrefs.GetInt("quality", 2));
        }

        // Graphics
        public void SetQuality(int index)
        {
            PlayerPrefs.SetInt("quality", index);
            QualitySettings.SetQualityLevel(index);
            // Changing the quality level can change vSyncCount, so the saved vsync choice is
            // applied again (on by default, as GameManager applies it) and the toggle resynced.
            SetVSync(PlayerPrefs.GetInt("vsync", 1) == 1);
            // SetVSync has just saved the key, so reading it without a default gives the same
            // value as the line above.
            vsyncToggle.GetComponent<Toggle>().isOn = PlayerPrefs.GetInt("vsync") == 1;
            // Index 2, and any other value, marks the third button.
            switch (index)
            {
                case 0:
                    poorButton.GetComponent<Image>().sprite = setQualitySprite;
                    niceButton.GetComponent<Image>().sprite = defaultQualitySprite;
                    wonderfulButton.GetComponent<Image>().sprite = defaultQualitySprite;
                    break;

                case 1:
                    niceButton.GetComponent<Image>().sprite = setQualitySprite;
                    poorButton.GetComponent<Image>().sprite = defaultQualitySprite;
                    wonderfulButton.GetComponent<Image>().sprite = defaultQualitySprite;
                    break;

                default:
                    wonderfulButton.GetComponent<Image>().sprite = setQualitySprite;
                    niceButton.GetComponent<Image>().sprite = defaultQualitySprite;
                    poorButton.GetComponent<Image>().sprite = defaultQualitySprite;
                    break;
            }
        }

        public void ChangeActivePanel(string value)
        {
            switch (value)
            {
                case "audio":
                    // Both volumes default to 1, shown as 100%, when none is saved.
                    musicsSlider.value = PlayerPrefs.GetFloat("musicVolume", 1);
                    effectsSlider.value = PlayerPrefs.GetFloat("effectVolume", 1);
                    musicSliderValue.text = (int)(musicsSlider.value * 100) + "%";
                    effectsSliderValue.text = (int)(effectsSlider.value * 100) + "%";
                    audioPanel.SetActive(true);
                    graphicsPanel.SetActive(false);
                    controlsPanel.SetActive(false);
                    // EventSystem ignores selecting the object that is already selected, so
                    // clearing first makes the button's select state apply again.
                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(audioMainButton);
                    break;
                case "graphics":
                    // Awake's SetQuality has already saved vsync, so the missing default here does
                    // not matter. SetQuality below resyncs the toggle anyway.
                    fullScreenToggle.GetComponent<Toggle>().isOn = PlayerPrefs.GetInt("fullscreen") == 1;
                    vsyncToggle.GetComponent<Toggle>().isOn = PlayerPrefs.GetInt("vsync") == 1;
                    _resolutions = Screen.resolutions;
                    // Reloading the index discards a resolution that was browsed but not applied.
                    _currentResolutionIndex = PlayerPrefs.GetInt("resolution", 0);
                    if (_currentResolutionIndex >= _resolutions.Length) _currentResolutionIndex = 0;
                    SetResolutionText(_resolutions[_currentResolutionIndex]);
                    SetQuality(PlayerPrefs.GetInt("quality", 2));
                    audioPanel.SetActive(false);
                    graphicsPanel.SetActive(true);
                    controlsPanel.SetActive(false);
                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(graphicsMainButton);
                    break;
                case "controls":
                    audioPanel.SetActive(false);
                    graphicsPanel.SetActive(false);
                    controlsPanel.SetActive(true);
                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(controlsMainButton);
                    // The glyph labels are rebuilt each time this panel opens, including when
                    // HideRemapMenu returns here after remapping.
                    jumpText.text = _globalVariables.GetGlyphText("Jump") + " jump";
                    attackText.text = _globalVariables.GetGlyphText("Attack") + " attack/interact";
                    bowText.text = _globalVariables.GetGlyphText("Bow") + " use bow";
                    pauseText.text = _globalVariables.GetGlyphText("Pause") + " pause";
                    dashText.text = _globalVariables.GetGlyphText("Dash") + " dash";
                    viewText.text = _globalVariables.GetGlyphText("View") + " view";
                    break;
            }
        }

        // Audio
        public void SetMusicsVolume(float level)
        {
            PlayerPrefs.SetFloat("musicVolume", level);
            // Converts the linear level to decibels as 20·log10(level). For example, 1 gives 0 dB,
            // 0.5 gives about -6 dB and 0.1 gives -20 dB.
            musicMixer.SetFloat("volume", Mathf.Log10(level) * 20);
            // The cast truncates, so 0.999 shows as 99%.
            musicSliderValue.text = (int)(level * 100) + "%";
        }

        public void SetEffectsVolume(float level)
        {
            PlayerPrefs.SetFloat("effectVolume", level);
            effectsMixer.SetFloat("volume", Mathf.Log10(level) * 20);
            effectsSliderValue.text = (int)(level * 100) + "%";
        }

        // Fullscreen
        public void SetFullScreen(bool isFullscreen)
        {
            var value = 0;
            if (isFullscreen) value = 1;
            PlayerPrefs.SetInt("fullscreen", value);
            // This takes effect at once. ApplyResolution later reads the saved value, so a
            // resolution change keeps this choice.
            Screen.fullScreen = isFullscreen;
        }

        public void SetVSync(bool isVSync)
        {
            var value = 0;
            if (isVSync) value = 1;
            PlayerPrefs.SetInt("vsync", value);
            // A vSyncCount of 1 waits for every vertical blank, and 0 turns vsync off.
            QualitySettings.vSyncCount = isVSync ? 1 : 0;
        }

        // Resolution
        private void SetResolutionText(Resolution resolution)
        {
            resolutionText.text = resolution.width + "x" + resolution.height;
        }

        /// <summary>
        /// Only the index and label change; the screen is not touched until ApplyChanges.
        /// </summary>
        public void SetNextResolution()
        {
            _currentResolutionIndex = GetNextWrappedIndex(_resolutions, _currentResolutionIndex);
            SetResolutionText(_resolutions[_currentResolutionIndex]);
        }

        public void SetPreviousResolution()
        {
            _currentResolutionIndex = GetPreviousWrappedIndex(_resolutions, _currentResolutionIndex);
            SetResolutionText(_resolutions[_currentResolutionIndex]);
        }

        private void SetAndApplyResolution(int newResolutionIndex)
        {
            _currentResolutionIndex = newResolutionIndex;
            ApplyCurrentResolution();
        }

        private void ApplyCurrentResolution()
        {
            ApplyResolution(_resolutions[_currentResolutionIndex]);
        }

        private void ApplyResolution(Resolution resolution)
        {
            SetResolutionText(resolution);
            // Fullscreen comes from PlayerPrefs, not Screen.fullScreen, so the last saved choice
            // is kept.
            var isFullscreen = PlayerPrefs.GetInt("fullscreen") != 0;
            Screen.SetResolution(resolution.width, resolution.height, @isFullscreen);
            // Only the index is saved, not the width and height. If the resolution list gets
            // shorter, Awake's range check sends an out-of-range index back to 0.
            PlayerPrefs.SetInt("resolution", _currentResolutionIndex);
        }

        // Generic List Helper Methods
        private static int GetNextWrappedIndex<T>(ICollection<T> collection, int currentIndex)
        {
            // If list is empty, handle it appropriately, as we can't go next.
            if (collection.Count < 1) return 0;
            // Just increment and wrap using modulo arithmetic that C# uses correctly.
            return (currentIndex + 1) % collection.Count;
        }

        /// <summary>
        /// Steps back with wraparound. For example, with 5 entries, index 0 gives 4 and index 3
        /// gives 2.
        /// </summary>
        private static int GetPreviousWrappedIndex<T>(IList<T> collection, int currentIndex)
        {
            // If list is empty, handle it appropriately, as we can't go previous.
            if (collection.Count < 1) return 0;

            // Count down.
            var newIndex = currentIndex - 1;
            if (newIndex < 0)
                // Moved out of the bottom of the list, so go back to the end.
                return collection.Count - 1;
            // Careful to make sure modulo arithmetic works on negatives.
            return newIndex % collection.Count;
        }

        public void ApplyChanges()
        {
            // Applies the resolution currently shown in the label, which may be one browsed with
            // the arrows.
            SetAndApplyResolution(_currentResolutionIndex);
        }

        public void ShowRemapMenu()
        {
            // The main panel is hidden while remapping, and selection moves to the remap panel's
            // button.
            remapPanel.SetActive(true);
            IsControlRemapScreenOpen = true;
            mainPanel.SetActive(false);
            EventSystem.current.SetSelectedGameObject(remapMainButton);
        }

        public void HideRemapMenu()
        {
            // Saves the Rewired user data through its data store before leaving the remap screen.
            ReInput.userDataStore.Save();
            remapPanel.SetActive(false);
            IsControlRemapScreenOpen = false;
            mainPanel.SetActive(true);
            EventSystem.current.SetSelectedGameObject(controlsMainButton);
            // Reopening the controls panel rebuilds its glyph labels.
            ChangeActivePanel("controls");
        }
    }
}
