/*
 * Pulls an XP coin toward the player once touched, then awards XP, plays effects, updates a saved
 * count of collected coins and completes at most one coin-count quest per coin. OnTriggerEnter2D
 * guards with _hasCollided and starts GoToPlayer. GoToPlayer moves the coin, handles the rewards
 * and the PlayerPrefs counters, and destroys the object half a second later.
 */
using System.Collections;
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Items.XP
{
    public class XpCoinScript : MonoBehaviour
    {
        public ParticleSystem
            updateEffect;

        public ParticleSystem
            particleEffect;

        /// <summary>
        /// Set on the first contact with the player, so further trigger events while the coin is
        /// flying do not start a second GoToPlayer and give the rewards twice.
        /// </summary>
        private bool _hasCollided;
        private AudioSource _audioSource;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (_hasCollided) return;
            if (!collision.CompareTag("Player")) return;
            _hasCollided = true;
            StartCoroutine(GoToPlayer(collision.GetComponent<PlayerSystem>().GlobalVariables));
        }

        private IEnumerator GoToPlayer(GlobalVariables globalVariables)
        {
            var currentPosition = transform.position;
            var targetPosition = globalVariables.GetPlayerGameObject().transform.position;
            // The flight ends after 3 seconds or once the coin is within 2 units. If the coin
            // starts within 2 units, the loop never runs and the rewards follow at once.
            var timer = 3f;
            var maxDistance = Vector3.Distance(currentPosition, targetPosition);
            while (timer > 0f && maxDistance > 2)
            {
                currentPosition = transform.position;

                var vectorToTargetNormalized =
                    globalVariables.GetPlayerGameObject().transform.position - currentPosition;
                // The step is 8 units per second: at 60 frames per second deltaTime is about
                // 0.0167, so each frame moves the coin about 0.13 units.
                vectorToTargetNormalized = vectorToTargetNormalized.normalized * (Time.deltaTime * 8f);
                maxDistance = Vector3.Distance(currentPosition,
                    globalVariables.GetPlayerGameObject().transform.position);
                // Clamping to the distance measured before the move keeps a long frame step from
                // carrying the coin past the player. The loop test also reads this pre-move
                // distance.
                currentPosition += Vector3.ClampMagnitude(vectorToTargetNormalized, maxDistance);
                transform.position = currentPosition;
                timer -= Time.deltaTime;
                yield return null;
            }

            updateEffect.Stop();

            particleEffect.Play();
            updateEffect.gameObject.SetActive(false);
            _audioSource.Play();

            globalVariables.GetXpSystem().NewXpMessage(15, "XP Coin collected");
            // The running total is saved under "XpCoinsCollected". A negative saved value is reset
            // to 0 instead of being incremented.
            if (PlayerPrefs.GetInt("XpCoinsCollected", 0) >= 0)
                PlayerPrefs.SetInt("XpCoinsCollected", PlayerPrefs.GetInt("XpCoinsCollected") + 1);
            else
                PlayerPrefs.SetInt("XpCoinsCollected", 0);

            // The else-if chain completes only the first quest whose flag is still 0 and whose
            // threshold is met, then sets that flag to 1 so the quest never repeats. For example,
            // the coin that brings the count to 100 completes the first quest. If the count is
            // already 600 with all flags at 0, this coin completes the first quest and the next
            // coin the 500 one.
            if (PlayerPrefs.GetInt("XpCoinsCollected_1", 0) == 0 &&
                PlayerPrefs.GetInt("XpCoinsCollected", 0) >= 100)
            {
                globalVariables.GetGameManager().CompletedLocalQuest("collector", "collect 100 xp coins");
                globalVariables.GetXpSystem().NewXpMessage(50, "local quest completed");
                PlayerPrefs.SetInt("XpCoinsCollected_1", 1);
            }
            else if (PlayerPrefs.GetInt("XpCoinsCollected_2", 0) == 0 &&
                     PlayerPrefs.GetInt("XpCoinsCollected", 0) >= 500)
            {
                globalVariables.GetGameManager().CompletedLocalQuest("uncle scrooge", "collect 500 xp coins");
                globalVariables.GetXpSystem().NewXpMessage(100, "local quest completed");
                PlayerPrefs.SetInt("XpCoinsCollected_2", 1);
            }
            else if (PlayerPrefs.GetInt("XpCoinsCollected_3", 0) == 0 &&
                     PlayerPrefs.GetInt("XpCoinsCollected", 0) >= 1000)
            {
                globalVariables.GetGameManager().CompletedLocalQuest("green-eyed donald", "collect 1000 xp coins");
                globalVariables.GetXpSystem().NewXpMessage(150, "local quest completed");
                PlayerPrefs.SetInt("XpCoinsCollected_3", 1);
            }
            else if (PlayerPrefs.GetInt("XpCoinsCollected_4", 0) == 0 &&
                     PlayerPrefs.GetInt("XpCoinsCollected", 0) >= 2500)
            {
                globalVariables.GetGameManager().CompletedLocalQuest("a big package", "collect 2500 xp coins");
                globalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("XpCoinsCollected_4", 1);
            }
            else if (PlayerPrefs.GetInt("XpCoinsCollected_5", 0) == 0 &&
                     PlayerPrefs.GetInt("XpCoinsCollected", 0) >= 5000)
            {
                globalVariables.GetGameManager().CompletedLocalQuest("a pile of coins", "collect 5000 xp coins");
                globalVariables.GetXpSystem().NewXpMessage(200, "local quest completed");
                PlayerPrefs.SetInt("XpCoinsCollected_5", 1);
            }
            else if (PlayerPrefs.GetInt("XpCoinsCollected_6", 0) == 0 &&
                     PlayerPrefs.GetInt("XpCoinsCollected", 0) >= 10000)
            {
                globalVariables.GetGameManager().CompletedLocalQuest("time is coin", "collect 10000 xp coins");
                globalVariables.GetXpSystem().NewXpMessage(300, "local quest completed");
                PlayerPrefs.SetInt("XpCoinsCollected_6", 1);
            }

            // The half-second delay keeps the object, and the audio source that just started
            // playing, alive briefly after the rewards.
            Destroy(gameObject, .5f);
        }
    }
}
