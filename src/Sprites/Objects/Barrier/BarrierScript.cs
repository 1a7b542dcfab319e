/*
 * When the player enters, clears the player's current stone to "none", plays the stone panel's End
 * animation and stops every coroutine on the player's StoneSystem.
 */
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Objects.Barrier
{
    public class BarrierScript : MonoBehaviour
    {
        private static readonly int End = Animator.StringToHash("End");

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!collision.CompareTag("Player")) return;
            collision.GetComponent<StoneSystem>().CurrentStone = "none";
            collision.GetComponent<PlayerSystem>().GlobalVariables.GetHud().stonePanel.GetComponent<Animator>()
                .SetTrigger(End);
            collision.GetComponent<StoneSystem>().StopAllCoroutines();
        }
    }
}
