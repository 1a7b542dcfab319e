using Rewired;
using UI_Elements.Loading;
using UI_Elements.Options;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UI_Elements.Pause
{
    /// <summary>
    /// Pause menu: the "Pause" action opens and closes it and time stops while it is open. Its
    /// buttons resume the game or reload the level at the last respawn point.
    /// </summary>
    public class PauseScript : MonoBehaviour
    {
        private const int PlayerId = 0;
        private Player _player;
        private GlobalVariables _globalVariables;
        private bool _isGameInPause;

        [Header("Pause")]
        public GameObject pauseScreen;
        public GameObject pauseMainButton;

        // Options opened from the pause menu; "Pause" is ignored while its control remap screen
        // is open, as the remap screen reads the keys itself.
        public NewOptionsScript optionsScript;

        private void Awake()
        {
            _player = ReInput.players.GetPlayer(PlayerId);
            _globalVariables = FindObjectOfType<GlobalVariables>();
        }

        private void Update()
        {
            if (!_player.GetButtonDown("Pause"))
            {
                return;
            }

            if (optionsScript != null && optionsScript.IsControlRemapScreenOpen)
            {
                return;
            }

            if (_isGameInPause)
            {
                Resume();
            }
            else
            {
                Pause();
            }
        }

        public bool IsGameInPause()
        {
            return _isGameInPause;
        }

        /// <summary>
        /// Opens the pause screen and stops time. Nothing happens once the game is over, so the
        /// game-over slow motion is kept.
        /// </summary>
        public void Pause()
        {
            if (_globalVariables.GetGameManager().GameAsEnded)
            {
                return;
            }

            _isGameInPause = true;
            pauseScreen.SetActive(true);
            Time.timeScale = 0;
            // Clearing the selection first makes the EventSystem treat the button as newly
            // selected, so controller navigation starts on it.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(pauseMainButton);
        }

        /// <summary>
        /// Resume button; the "Pause" action does the same.
        /// </summary>
        public void Resume()
        {
            _isGameInPause = false;
            pauseScreen.SetActive(false);
            Time.timeScale = 1;
        }

        /// <summary>
        /// Reloads the current level. Each level puts the player back at the position its last
        /// respawn point saved (PlayerX/Y/Z), with the stats saved there.
        /// </summary>
        public void BackToRespawnPoint()
        {
            Resume();
            // No pause while the level loads; the loader keeps time running.
            enabled = false;
            _globalVariables.GetGameManager().GetComponent<LevelLoader>()
                .LoadLevel(SceneManager.GetActiveScene().name);
        }
    }
}
