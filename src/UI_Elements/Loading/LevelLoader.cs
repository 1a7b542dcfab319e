/*
 * Shows a loading screen with a random tip, waits 0.6 seconds, then loads the named scene
 * asynchronously while updating a progress bar and a percentage label. LoadLevel starts
 * PreLoadScene, which starts LoadAsynchronously. Each of these sets Time.timeScale to 1, so the
 * deltaTime-based timer advances even if the time scale was 0 before loading.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UI_Elements.Loading
{
    public class LevelLoader : MonoBehaviour
    {
        private GlobalVariables _globalVariables;

        public GameObject loadingScreen;
        public Slider slider;
        public TextMeshProUGUI progressText;
        public TextMeshProUGUI tipText;

        // Start is called before the first frame update
        private void Start()
        {
            _globalVariables = FindObjectOfType<GlobalVariables>();
        }

        public void LoadLevel(string levelName)
        {
            Time.timeScale = 1;
            var scene = SceneManager.GetActiveScene();
            StartCoroutine(PreLoadScene(levelName));
        }

        private IEnumerator PreLoadScene(string levelName)
        {
            Time.timeScale = 1;
            // Random.value lies in [0, 1], so RoundToInt(tip * 20) gives 0 to 20. For example,
            // 0.52 gives 10.4, which rounds to 10. Results 0 and 20 each cover half-width ranges,
            // and 19 has no case of its own. The default tip therefore takes both 19 and 20, and
            // comes up 1.5 times as often as tips 1 to 18.
            var tip = Random.value;
            tipText.text = Mathf.RoundToInt(tip * 20) switch
            {
                0 => "stuck in a level ? you can go back to the last respawn point from the pause menu",
                1 => "jump and dash together can make you go further",
                2 => "sometimes, running away from an enemy is the best solution",
                3 => "hunted ? dashing will make you go faster than running",
                4 => "blocked in a level ? breathe for a moment and think about how you can do it",
                5 => "look around for stones: they are always there to help you",
                6 => "you can press " + _globalVariables.GetGlyphText("View") + "to have a better look of the level",
                7 => "walking ennemies cannot pass through a conveyor",
                8 => "bombs can break red boxes",
                9 => "you can change the resolution and quality from the options menu",
                10 => "arrows can activate pressure plates",
                11 => "you can find arrows on the ground",
                12 => "you don't have infinite arrows, use them wisely !",
                13 => "don't know what to do ?\nlook for local quests around the world",
                14 => "visual indicators can help you see offscreen objects",
                15 => "when you're stuck, always search for lights with the same color",
                16 => "collecting xp can increase your max health and shield",
                17 => "collecting xp can make you carry more arrows",
                18 => "when it's sunny outside, go see your friends (if applicable)",
                _ =>
                    "want to know how many ennemies you killed ? select stats from main menu to see some useful stats"
            };
            // The screen is activated only after the tip text is set.
            loadingScreen.SetActive(true);
            var timer = 0.6f;
            // The timer uses scaled deltaTime, which is why the time scale is forced to 1 on each
            // frame.
            while (timer > 0f)
            {
                Time.timeScale = 1;
                timer -= Time.deltaTime;
                yield return null;
            }

            // Loading runs as a separate coroutine, and PreLoadScene ends right after starting it.
            StartCoroutine(LoadAsynchronously(levelName));
        }

        private IEnumerator LoadAsynchronously(string levelName)
        {
            var operation = SceneManager.LoadSceneAsync(levelName);

            while (!operation.isDone)
            {
                Time.timeScale = 1;

                // Dividing by 0.9 and clamping maps raw progress 0 to 0.9 onto 0 to 1. For
                // example, raw 0.45 gives 0.5, which shows as "loading... 50%".
                var progress = Mathf.Clamp01(operation.progress / 0.9f);
                // The bar and label stay hidden until progress passes 1%.
                if (progress > 0.01)
                {
                    progressText.gameObject.SetActive(true);
                    slider.gameObject.SetActive(true);
                }

                slider.value = progress;
                // At 90% or more the label switches to "finishing". For example, raw 0.81 gives
                // 0.9, which shows as "finishing... 90%".
                if ((int)(progress * 100) < 90)
                    progressText.text = "loading... " + (int)(progress * 100) + "%";
                else
                    progressText.text = "finishing... " + (int)(progress * 100) + "%";


                yield return null;
            }
        }
    }
}
