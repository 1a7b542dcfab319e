using System.Collections;
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Items.Health
{
    public class HealthPickup : MonoBehaviour
    {
        public int healAmount;
        public GameObject itemPickup;
        private bool _pickedUp;

        /// <summary>
        /// Any collider starts a coroutine. It ends at once for non-players or a player at full
        /// health, leaving the pickup in place.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            //if the player has collected the item, stop the script
            if (!_pickedUp) StartCoroutine(Trigger(other.gameObject));
        }

        private IEnumerator Trigger(GameObject other)
        {
            //if the player doesnt have the full health, into the stuff
            if (!other.CompareTag("Player") || (other.GetComponent<PlayerSystem>().WhatIsCurrentHealth() >=
                                                other.GetComponent<PlayerSystem>().maxHealth) ||
                (other.GetComponent<PlayerSystem>().maxHealth ==
                 other.GetComponent<PlayerSystem>().WhatIsCurrentHealth())) yield break;

            //if another coroutine has give the health, stop this script
            //if has not the player has a playerSystem, stop this script
            if (_pickedUp || other.GetComponent<PlayerSystem>() == null) yield break;
            //to another coroutine that the health has been given
            _pickedUp = true;

            //and continue the stuff
            var position = other.transform.position;

            //call the function of the player
            other.GetComponent<PlayerSystem>().GetHealth(healAmount);

            //check inventory
            PlayerPrefs.SetInt("HealItemUsed", PlayerPrefs.GetInt("HealItemUsed", 0) + 1);

            other.GetComponent<PlayerSystem>().GlobalVariables.GetXpSystem()
                .NewXpMessage(10, "health picked up");

            Instantiate(itemPickup, new Vector3(position.x, position.y, position.z), Quaternion.identity);
            GetComponent<SpriteRenderer>().enabled = false;
            GetComponentInChildren<ParticleSystem>().Stop();
            // Sound plays at full volume as 2D audio. The object stays, hidden, until the sound
            // ends.
            GetComponent<AudioSource>().volume = 1f;
            GetComponent<AudioSource>().spatialBlend = 0f;
            GetComponent<AudioSource>().Play();
            while (GetComponent<AudioSource>().isPlaying) yield return null;
            Destroy(gameObject);
        }
    }
}
