using TMPro;
using UnityEngine;

namespace UI_Elements.Quests
{
    /// <summary>
    /// One quest on the HUD, made by GameManager.NewQuest or CompletedLocalQuest under the HUD's
    /// questStartPosition: its title, its message and how far it is, e.g. "1/3".
    /// </summary>
    public class QuestScript : MonoBehaviour
    {
        // Seconds a completed quest stays on screen before it leaves.
        private const float TimeBeforeLeaving = 3f;

        [Header("Texts")]
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI messageText;
        public TextMeshProUGUI progressText;

        private int _objective;
        private int _progress;
        private bool _isCompleted;

        /// <summary>
        /// Shows the quest. An objective of 0 is a local quest already completed: it shows as
        /// completed and leaves.
        /// </summary>
        public void StartQuest(string title, string message, int objective, int progress)
        {
            titleText.text = title;
            messageText.text = message;
            _objective = objective;
            _progress = progress;

            if (_objective == 0)
            {
                EndQuest();
                return;
            }

            progressText.text = _progress + "/" + _objective;
        }

        /// <summary>
        /// One more step done; the last one completes the quest.
        /// </summary>
        public void UpdateQuest()
        {
            if (_isCompleted)
            {
                return;
            }

            _progress++;
            progressText.text = _progress + "/" + _objective;

            if (_progress >= _objective)
            {
                EndQuest();
            }
        }

        /// <summary>
        /// Shows the quest as completed, then removes it. Only the first call counts.
        /// </summary>
        public void EndQuest()
        {
            if (_isCompleted)
            {
                return;
            }

            _isCompleted = true;
            progressText.text = "completed";
            Destroy(gameObject, TimeBeforeLeaving);
        }
    }
}
