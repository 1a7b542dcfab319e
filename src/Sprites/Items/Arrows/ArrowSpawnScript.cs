/*
 * Gives one arrow to a player who touches this pickup. If the player already carries the maximum,
 * it shows a "cannot carry" message instead and leaves the pickup in place. OnTriggerEnter2D and
 * CapCooldown share _canShowCap: the coroutine clears it and sets it again later, which limits how
 * often the full-quiver message appears.
 */
using System.Collections;
using Sprites._Main_character.Scripts;
using TMPro;
using UnityEngine;

namespace Sprites.Items.Arrows
{
    public class ArrowSpawnScript : MonoBehaviour
    {
        private static readonly int Change = Animator.StringToHash("Change");

        /// <summary>
        /// Cleared for seven seconds after the full-quiver message, so staying on the pickup or
        /// touching it again shows the message at most once in that time.
        /// </summary>
        private bool _canShowCap = true;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            //when collided with something
            if (!collision.CompareTag("Player")) return;
            if (collision.GetComponent<PlayerSystem>().ArrowsLeft >=
                collision.GetComponent<PlayerSystem>().MaxArrows)
            {
                if (!_canShowCap) return;
                collision.GetComponent<PlayerSystem>().GlobalVariables.GetGameManager().ShowNewTextDamage(
                    collision.transform, "cannot carry\nmore arrows", new Color32(178, 162, 166, 255), 8, false);
                StartCoroutine(CapCooldown());
            }
            else
            {
                // The HUD text is rewritten after the increment, so a player holding 3 arrows sees
                // "  x4".
                collision.GetComponent<PlayerSystem>().ArrowsLeft++;
                collision.GetComponent<PlayerSystem>().GlobalVariables.GetHud().currentArrowsText.GetComponent<Animator>()
                    .SetTrigger(Change);
                collision.GetComponent<PlayerSystem>().GlobalVariables.GetHud().currentArrowsText.text =
                    "  x" + collision.GetComponent<PlayerSystem>().ArrowsLeft;
                //parameeters: xp value, string that will be displayed
                collision.GetComponent<PlayerSystem>().GlobalVariables.GetXpSystem()
                    .NewXpMessage(5, "arrow picked up");
                Destroy(gameObject, 0f);
            }
        }

        private IEnumerator CapCooldown()
        {
            _canShowCap = false;
            // This counts down with Time.deltaTime, so the wait is seven seconds of scaled game
            // time rather than a number of frames.
            var timer = 7f;
            while (timer > 0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }

            _canShowCap = true;
            yield return null;
        }
    }
}
