using System.Collections;
using Sprites._Main_character.Scripts;
using UnityEngine;

namespace Sprites.Items.Shield
{
    public class ShieldPickup : MonoBehaviour
    {
        public int healAmount;
        public GameObject itemPickup;
        private bool _pickedUp;

        /// <summary>
        /// Every collider starts a coroutine. Non-players, and players at full shield, end it at
        /// once, and the pickup stays.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            //if the player has collected the item, stop the script
            if (!_pickedUp) StartCoroutine(Trigger(other.gameObject));
        }

        private IEnumerator Trigger(GameObject other)
        {
            //if the player doesnt have the full health, into the stuff
            if (!other.CompareTag("Player") ||
                other.GetComponent<PlayerSystem>().WhatIsCurrentShield() >= other.GetComponent<PlayerSystem>()
                    .maxShield || other.GetComponent<PlayerSystem>().maxShield ==
                other.GetComponent<PlayerSystem>().WhatIsCurrentShield()) yield break;

            //if another coroutine has give the shield, stop this script
            //if has not the player has a playerSystem, stop this script
            if (_pickedUp || other.GetComponent<PlayerSystem>() == null) yield break;
            //to another coroutine that the shield has been given
            _pickedUp = true;

            //and continue the stuff
            var position = other.transform.position;

            //call the function of the player
            other.GetComponent<PlayerSystem>().GetShield(healAmount);

            //check inventory
            PlayerPrefs.SetInt("ShieldItemUsed", PlayerPrefs.GetInt("ShieldItemUsed", 0) + 1);

            //parameeters: xp value, string that will be displayed
            other.GetComponent<PlayerSystem>().GlobalVariables.GetXpSystem()
                .NewXpMessage(10, "shield picked up");

            Instantiate(itemPickup, new Vector3(position.x, position.y, position.z), Quaternion.identity);
            GetComponent<SpriteRenderer>().enabled = false;
            GetComponentInChildren<ParticleSystem>().Stop();
            // Full volume and 2D blend make the sound independent of distance. The sprite is
            // hidden while it plays and the object is destroyed after.
            GetComponent<AudioSource>().volume = 1f;
            GetComponent<AudioSource>().spatialBlend = 0f;
            GetComponent<AudioSource>().Play();
            while (GetComponent<AudioSource>().isPlaying) yield return null;
            Destroy(gameObject);
        }
    }
}
