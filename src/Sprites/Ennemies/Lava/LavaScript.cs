/*
 * Applies 500 health damage to a Player-tagged collider each time it enters this trigger.
 */
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Ennemies.Lava
{
    public class LavaScript : MonoBehaviour
    {
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Player")) collision.GetComponent<PlayerSystem>().TakeHealthDamage(500);
        }
    }
}
